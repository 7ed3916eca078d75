using System.Text;

namespace Tests;

public class QNIntegratorTests
{
    static readonly string Exe = Mono.Exe("003_QNIntegrator/src/QNIntegrator", "QNIntegrator.exe");

    /// <summary>A folder, both working folder and HOME, with a 6-byte SCP record and a patient XML.</summary>
    static string Folder(string dateOfBirth = "05/11/1962")
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllBytes(Path.Combine(dir, "ecg.scp"), [0, 0, 6, 0, 0, 0]);
        File.WriteAllText(Path.Combine(dir, "patient.xml"),
            $"<Patient><id>1001</id><dateOfBirth>{dateOfBirth}</dateOfBirth><firstName>John  </firstName><lastName>Smith </lastName><gender>1</gender></Patient>");
        return dir;
    }

    static string Pdf(string dir) => File.ReadAllText(Path.Combine(dir, "ecg.pdf"), Encoding.Latin1);

    [Fact]
    public void ReportHoldsThePatientAndTheSavedOptionsAreReadLater()
    {
        string dir = Folder();
        string[] args = ["-file=ecg.scp", "-output=ecg.pdf", "-patient=patient.xml"];

        var (exitCode, _) = Mono.Run(Exe, dir, args);

        Assert.Equal(0, exitCode);
        // The trailing spaces in the XML names do not appear in the report's name line.
        Assert.Contains("(Name: John Smith)", Pdf(dir));
        Assert.Contains("(Recording: ecg.scp", Pdf(dir));
        string options = Path.Combine(dir, "CardioView", "options.xml");
        Assert.True(File.Exists(Path.Combine(dir, "CardioView", "printoptions.xml")));
        // Changing speed 25 to 50 in the saved options proves that the second run reads the file
        // instead of taking the defaults again.
        File.WriteAllText(options, File.ReadAllText(options).Replace("\"25\"", "\"50\""));

        Mono.Run(Exe, dir, args);

        Assert.Contains("Speed: 50 mm/s", Pdf(dir));
    }

    [Fact]
    public void BiologRecordingIsReceivedIntoTheReport()
    {
        string dir = Folder();
        File.Move(Path.Combine(dir, "ecg.scp"), Path.Combine(dir, "device.scp"));
        string[] args = ["-file=ecg.scp", "-output=ecg.pdf", "-patient=patient.xml", "-biolog=on"];

        // Without BIOLOG_DEVICE the recorder copies nothing, so ecg.scp is missing and no PDF is
        // written.
        var (_, withoutDevice) = Mono.Run(Exe, dir, args);
        Assert.Contains("SCP file doesn't exists!", withoutDevice);
        Assert.False(File.Exists(Path.Combine(dir, "ecg.pdf")));

        // Once BIOLOG_DEVICE names the device file, that file is copied to ecg.scp and the report
        // is produced.
        var (exitCode, _) = Mono.Run(Exe, dir, args, ("BIOLOG_DEVICE", Path.Combine(dir, "device.scp")));
        Assert.Equal(0, exitCode);
        Assert.True(File.Exists(Path.Combine(dir, "ecg.scp")));
        Assert.Contains("(Name: John Smith)", Pdf(dir));
    }

    [Fact]
    public void MissingOrInvalidRecordExitsWithMinusOne()
    {
        string dir = Folder();

        var (missing, _) = Mono.Run(Exe, dir, ["-file=none.scp", "-output=ecg.pdf", "-logging=on"]);
        // An exit code of -1 is seen here as 255, because the process exit status keeps only its
        // low 8 bits.
        Assert.Equal(255, missing);
        Assert.Contains("Event Name:FileNotFound", File.ReadAllText(Path.Combine(dir, "logfile.txt")));

        // Bytes 2 to 5 now claim 7 bytes against a 6-byte file, so the record fails the SCP check.
        File.WriteAllBytes(Path.Combine(dir, "ecg.scp"), [0, 0, 7, 0, 0, 0]);
        var (invalid, _) = Mono.Run(Exe, dir, ["-file=ecg.scp", "-output=ecg.pdf"]);
        Assert.Equal(255, invalid);
        Assert.False(File.Exists(Path.Combine(dir, "ecg.pdf")));
    }

    [Fact]
    public void MissingOrShortOutputIsRejected()
    {
        string dir = Folder();
        Assert.Contains("Invalid arguments!", Mono.Run(Exe, dir, ["-file=ecg.scp"]).Output);
        // An output name as short as a.pdf is rejected, just as a missing one is.
        Assert.Contains("Invalid arguments!", Mono.Run(Exe, dir, ["-file=ecg.scp", "-output=a.pdf"]).Output);
    }

    [Fact]
    public void DateOfBirthThatDoesNotSplitLeavesOutThePatient()
    {
        string dir = Folder(dateOfBirth: "1962-11-05");

        var (exitCode, output) = Mono.Run(Exe, dir, ["-file=ecg.scp", "-output=ecg.pdf", "-patient=patient.xml"]);

        Assert.Equal(0, exitCode);
        // A yyyy-MM-dd date does not split like 05/11/1962 does, so no patient details are printed
        // and the report's name is left empty.
        Assert.DoesNotContain(" > First name", output);
        Assert.Contains("(Name:  )", Pdf(dir));
    }

    [Fact]
    public void QuotedOrSpaceSeparatedValueKeepsItsColon()
    {
        string dir = Folder();
        // The colon stays in the file name both when the value is quoted and when it is given as a
        // separate argument.
        Mono.Run(Exe, dir, ["-file=ecg.scp", "-output=\"ecg:1.pdf\""]);
        Assert.True(File.Exists(Path.Combine(dir, "ecg:1.pdf")));
        Mono.Run(Exe, dir, ["-file", "ecg.scp", "-output", "ecg:2.pdf"]);
        Assert.True(File.Exists(Path.Combine(dir, "ecg:2.pdf")));
    }
}
