using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

/// <summary>
/// Starts a program as a user would, with the stand-ins of stubs/ on PATH and the temp directory
/// that the stand-ins keep their state in, and returns what it printed.
/// </summary>
static class Shell
{
    public static string NewTempDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "ftp-tests", Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static string Run(string tmpDir, string workDir, string fileName, string arguments, out int exitCode)
    {
        ProcessStartInfo psi = new ProcessStartInfo(fileName, arguments);
        psi.UseShellExecute = false;
        psi.RedirectStandardOutput = true;
        psi.WorkingDirectory = workDir;
        psi.EnvironmentVariables["TMPDIR"] = tmpDir;

        // A program that it starts in the background may keep the pipe open: the end of the output
        // is awaited for a while only.
        StringBuilder output = new StringBuilder();
        using (ManualResetEvent ended = new ManualResetEvent(false))
        using (Process process = new Process())
        {
            process.StartInfo = psi;
            process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data == null)
                {
                    ended.Set();
                }
                output.AppendLine(e.Data);
            };
            process.Start();
            process.BeginOutputReadLine();
            process.WaitForExit(int.MaxValue);
            ended.WaitOne(2000);
            exitCode = process.ExitCode;
            return output.ToString();
        }
    }

    public static string Run(string tmpDir, string fileName, string arguments)
    {
        int exitCode;
        return Run(tmpDir, Path.GetTempPath(), fileName, arguments, out exitCode);
    }
}
