using System.Diagnostics;

namespace Tests;

/// <summary>Starts a built net48 program under mono, as the README starts it.</summary>
static class Mono
{
    static readonly string Root = FindRoot();

    static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Suite.slnx"))) dir = dir.Parent!;
        return dir.FullName;
    }

    /// <summary>The exe built with this test assembly's configuration (bin/CONFIG/net10.0).</summary>
    public static string Exe(string project, string name)
    {
        string configuration = new DirectoryInfo(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory)).Parent!.Name;
        return Path.Combine(Root, project, "bin", configuration, "net48", name);
    }

    /// <summary>Runs the exe in workDir, which is also its HOME.</summary>
    public static (int ExitCode, string Output) Run(string exe, string workDir, string[] args, params (string Key, string Value)[] env)
    {
        var info = new ProcessStartInfo("mono", [exe, .. args])
        {
            WorkingDirectory = workDir,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        info.Environment["MONO_IOMAP"] = "all";
        info.Environment["HOME"] = workDir;
        foreach (var (key, value) in env) info.Environment[key] = value;
        using var process = Process.Start(info)!;
        var error = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd() + error.Result;
        process.WaitForExit();
        return (process.ExitCode, output);
    }
}
