/*
 * Runs the setup's installer class end to end under Mono's installutil, in a temporary folder laid
 * out as an installed copy. It then checks what the install and the uninstall left behind: signed
 * executables, shortcut files, firewall rule lines, the service state and the running tray
 * process. Each test owns one temp directory, and the firewall rules file is read from that same
 * directory. Dispose kills the tray process, stops the service and deletes the directory, so
 * nothing carries over to the next test.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// Installer1 as Mono's installutil drives it, in a copy of bin/ laid out as the setup installs it,
/// and Uninstall.exe as the user starts it.
/// </summary>
public class SetupTests : IDisposable
{
    const string InstallUtil = "/usr/lib/mono/4.5/installutil.exe";
    /// <summary>
    /// Four levels up from the test binaries is the folder that holds bin/ and stubs/.
    /// </summary>
    static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
    readonly string tmpDir = Shell.NewTempDir();
    readonly string installDir;
    readonly string menuDir;

    public SetupTests()
    {
        // The space in the folder name means every command built from these paths has to quote
        // them.
        installDir = Path.Combine(tmpDir, "install dir");
        menuDir = Path.Combine(installDir, "SYTEBEX FTP Server");
    }

    public void Dispose()
    {
        // Installer1 ends the tray app by its process name, which Mono gives to the runtime instead.
        Shell.Run(tmpDir, "pkill", "-f \"" + installDir + "/FTP_Server_App.exe\"");
        // The three-argument Run ignores the exit code, so cleanup goes on even when the tray app
        // or the service never started.
        Shell.Run(tmpDir, "sc.exe", "stop SYTEBEX_FTP_Server");
        Directory.Delete(tmpDir, true);
    }

    string Run(string fileName, string arguments)
    {
        int exitCode;
        string output = Shell.Run(tmpDir, installDir, fileName, arguments, out exitCode);
        // The program's output is the failure message, so a failing tool's text appears in the
        // report.
        Assert.True(exitCode == 0, output);
        return output;
    }

    string Rules()
    {
        return File.ReadAllText(Path.Combine(tmpDir, "netsh-firewall.rules"));
    }

    bool ServiceRuns()
    {
        return Shell.Run(tmpDir, "sc.exe", "query SYTEBEX_FTP_Server").Contains("RUNNING");
    }

    /// <summary>
    /// Lays bin/ and a CodeSign folder (the signtool stand-in and a self-made certificate) in the
    /// install folder, with the service's folder and a free port set, and runs the install.
    /// </summary>
    void Install()
    {
        Directory.CreateDirectory(Path.Combine(installDir, "CodeSign"));
        foreach (string file in Directory.GetFiles(Path.Combine(Root, "bin")))
        {
            File.Copy(file, Path.Combine(installDir, Path.GetFileName(file)));
        }
        File.Copy(Path.Combine(Root, "stubs", "signtool.exe"), Path.Combine(installDir, "CodeSign", "signtool.exe"));
        // The working directory is installDir, so cert.pem and key.pem land there. cert.pem is the
        // CA that later verifies the signed files.
        Run("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 1 -subj /CN=Test");
        Run("openssl", "pkcs12 -export -inkey key.pem -in cert.pem -out CodeSign/cert.pfx -passout pass:<CERT_PASSWORD>");
        // Random.Next excludes its upper bound, so the port is between 20000 and 29999. It is
        // picked at random and not checked to be free.
        File.WriteAllText(Path.Combine(installDir, "FTP_Server_Config.xml"), string.Format(
            "<FTP_Server><HostIPAddress /><Port>{0}</Port><Path>{1}</Path><Security>Off</Security></FTP_Server>",
            new Random().Next(20000, 30000), Path.Combine(tmpDir, "ftp root")));

        Run("mono", InstallUtil + " Install.exe");
    }

    string SvcRule
    {
        get { return "SYTEBEX FTP Server|" + Path.Combine(installDir, "FTP_Server_Svc.exe"); }
    }

    [Fact]
    public void InstallSignsMakesTheShortcutsAddsOneFirewallRuleAndStartsTheTrayApp()
    {
        // The rules file starts with the service's rule twice. The assert below expects exactly
        // one line after the install.
        File.WriteAllLines(Path.Combine(tmpDir, "netsh-firewall.rules"), new[] { SvcRule, SvcRule });
        Install();

        foreach (string program in new[] { "FTP_Server_App.exe", "Uninstall.exe" })
        {
            Run("osslsigncode", "verify -CAfile cert.pem -in " + program);
        }
        // The folder held the certificate and its key, and it must be gone once signing is done.
        Assert.False(Directory.Exists(Path.Combine(installDir, "CodeSign")));
        Assert.Contains("TargetPath=" + Path.Combine(installDir, "FTP_Server_App.exe"), File.ReadAllText(Path.Combine(menuDir, "FTP_Server_App.lnk")));
        Assert.Contains("IconLocation=" + Path.Combine(installDir, "scanner_delete.ico"), File.ReadAllText(Path.Combine(menuDir, "Uninstall.lnk")));
        Assert.Equal(SvcRule + "\n", Rules());
        // Searches every process's command line for the installed tray exe's path, which shows the
        // install launched it.
        Assert.Contains(Directory.GetDirectories("/proc"), dir => File.Exists(dir + "/cmdline") && File.ReadAllText(dir + "/cmdline").Contains(installDir + "/FTP_Server_App.exe"));
    }

    [Fact]
    public void UninstallDeletesTheRuleEndsTheServiceAndDeletesLogsAndMenu()
    {
        Install();
        // The service may come up only after installutil returns, so this waits up to 15 s in 500
        // ms steps before the assert.
        for (int waited = 0; !ServiceRuns() && waited < 15000; waited += 500)
        {
            Thread.Sleep(500);
        }
        Assert.True(ServiceRuns());
        // An empty Logs folder is created so that the uninstall's deletion of it can be checked.
        Directory.CreateDirectory(Path.Combine(installDir, "Logs"));

        Run("mono", InstallUtil + " /u Install.exe");

        Assert.Equal(string.Empty, Rules());
        Assert.False(ServiceRuns());
        Assert.False(Directory.Exists(Path.Combine(installDir, "Logs")));
        Assert.False(Directory.Exists(menuDir));
    }

    [Fact]
    public void UninstallExeStartsMsiexecWithTheStoredProductCode()
    {
        // The finally block deletes the whole key tree even if the assert fails, so later runs do
        // not find the value.
        const string code = "{0D7A3E5C-1B2F-4C6D-8E9F-A0B1C2D3E4F5}";
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Wow6432Node\CKBS\SYTEBEX FTP Server"))
        {
            key.SetValue("ProductCode", code);
        }
        string log = Path.Combine(tmpDir, "msiexec.log");
        try
        {
            Shell.Run(tmpDir, "mono", Path.Combine(Root, "bin", "Uninstall.exe"));
            // Uninstall.exe may exit before msiexec has written its log, so this waits up to 5 s
            // for the file.
            for (int waited = 0; !File.Exists(log) && waited < 5000; waited += 100)
            {
                Thread.Sleep(100);
            }
            // "/x" followed by the product code is msiexec's uninstall form.
            Assert.Equal("/x " + code, File.ReadAllText(log).Trim());
        }
        finally
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Wow6432Node\CKBS");
        }
    }
}
