/*
 * Runs the built jreupd.exe under mono against a temporary application folder that holds some JRE
 * folders. It then checks which folder's contents ended up where, by the marker files left behind.
 */
namespace Tests;

public class JreupdTests
{
    /// <summary>
    /// Each named folder gets one file, named after the folder and holding its name. So a file's
    /// name alone shows where that folder's contents moved.
    /// </summary>
    static string AppFolder(params string[] folders)
    {
        string app = Directory.CreateTempSubdirectory().FullName;
        File.Copy(Mono.Exe("001_jreupd/src", "jreupd.exe"), Path.Combine(app, "jreupd.exe"));
        foreach (string folder in folders)
        {
            Directory.CreateDirectory(Path.Combine(app, folder));
            File.WriteAllText(Path.Combine(app, folder, folder + ".txt"), folder);
        }
        return app;
    }

    [Fact]
    public void StagedJreIsSwappedIn()
    {
        string app = AppFolder("jre7", "jreupdate", "jrebac");

        // The working folder is a separate empty folder. The test therefore expects the folders to
        // be found beside the exe, not in the working folder.
        var (exitCode, _) = Mono.Run(Path.Combine(app, "jreupd.exe"), Directory.CreateTempSubdirectory().FullName, []);

        Assert.Equal(0, exitCode);
        // The old jrebac.txt is gone, so the previous backup is replaced rather than merged with
        // the outgoing jre7.
        Assert.Equal(["jre7.txt"], Directory.GetFiles(Path.Combine(app, "jrebac")).Select(Path.GetFileName));
        Assert.Equal(["jreupdate.txt"], Directory.GetFiles(Path.Combine(app, "jre7")).Select(Path.GetFileName));
        Assert.False(Directory.Exists(Path.Combine(app, "jreupdate")));
    }

    [Fact]
    public void WithoutUpdateNothingMoves()
    {
        string app = AppFolder("jre7", "jrebac");

        Mono.Run(Path.Combine(app, "jreupd.exe"), app, []);

        Assert.True(File.Exists(Path.Combine(app, "jre7", "jre7.txt")));
        Assert.True(File.Exists(Path.Combine(app, "jrebac", "jrebac.txt")));
    }
}
