/*
 * Drives the tray app's MainForm the way a user would: it writes the settings file, shows the
 * form, clicks menu items through their private fields, and then checks the dialogs seen, the
 * settings file and sc's view of the service. Modal dialogs would block the click that opens them,
 * so a WinForms timer on the same thread records each new modal form and answers it. Tests run one
 * at a time because they share the settings file, the Logs folder and the single service name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using FTP_Server_App;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The tray app's jobs, each through MainForm and its menu. Application.StartupPath is where MainForm
/// finds its settings file and the service, so under the test host each test runs again in a
/// process of its own (this assembly's Main) started from the program's folder.
/// </summary>
public class TrayTests
{
    const string Service = "SYTEBEX_FTP_Server";
    const string FolderMissing = "'폴더 경로'를 설정해주십시오.";
    static readonly string AppDir = AppDomain.CurrentDomain.BaseDirectory;
    /// <summary>
    /// The service's root folder. The start-up test checks that MainForm creates it.
    /// </summary>
    static readonly string Folder = Path.Combine(Path.GetTempPath(), "ftp root");
    readonly List<string> seen = new List<string>();
    /// <summary>
    /// Holds forms already handled, so a dialog still open on a later tick is not recorded or
    /// answered twice.
    /// </summary>
    readonly HashSet<Form> answered = new HashSet<Form>();
    /// <summary>
    /// Returning true means the handler dealt with the form itself; returning false falls back to
    /// answering Yes.
    /// </summary>
    Func<Form, bool> dialogHandler;
    System.Windows.Forms.Timer answerer;

    /// <summary>
    /// args[0] names a public test method, which runs on a fresh instance on this thread. A failure
    /// arrives wrapped in TargetInvocationException, and its inner exception is printed so the
    /// parent's assert shows it.
    /// </summary>
    static int Main(string[] args)
    {
        try
        {
            typeof(TrayTests).GetMethod(args[0]).Invoke(new TrayTests(), null);
            return 0;
        }
        catch (TargetInvocationException ex)
        {
            Console.WriteLine(ex.InnerException);
            return 1;
        }
    }

    /// <summary>
    /// In the test host this runs the named test in a child process, asserts that the child exited
    /// with 0, and returns true so the host copy skips the body. Inside the child it returns false
    /// and the body runs. CallerMemberName supplies the calling test's name.
    /// </summary>
    static bool InOwnProcess([CallerMemberName] string test = null)
    {
        // Under mono the first command-line argument is the program's path, so its file name tells
        // the child from the test host.
        if (Path.GetFileName(Environment.GetCommandLineArgs()[0]) == "Tests.exe")
        {
            return false;
        }
        string tmpDir = Shell.NewTempDir();
        try
        {
            int exitCode;
            string output = Shell.Run(tmpDir, AppDir, "mono", "Tests.exe " + test, out exitCode);
            Assert.True(exitCode == 0, output);
        }
        finally
        {
            // The service is stopped whatever the child did, so the next test starts with it down.
            Shell.Run(tmpDir, "sc.exe", "stop " + Service);
            Directory.Delete(tmpDir, true);
        }
        return true;
    }

    #region MainForm as the program shows it

    /// <summary>
    /// Writes the settings file, then shows MainForm, which runs its Load. Every dialog is answered:
    /// by dialogHandler when it takes it, else with Yes. seen gets each message's text or dialog's Name.
    /// </summary>
    MainForm Open(string port, string path, string security)
    {
        WriteSettings(port, path, security);
        if (answerer == null)
        {
            // A WinForms timer ticks on the UI thread, including inside the nested message loop
            // that ShowDialog and MessageBox.Show run. That is what lets it answer dialogs while
            // the clicking code is blocked in them.
            answerer = new System.Windows.Forms.Timer { Interval = 100 };
            answerer.Tick += (s, e) =>
            {
                // answered.Add returns false for a form handled before, so only newly opened modal
                // forms pass the filter.
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && answered.Add(f)).ToList())
                {
                    // A message box here is a modal form with a private msgbox_text field, so its
                    // text is recorded. Any other dialog is recorded by its Name.
                    FieldInfo message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    seen.Add(message != null ? (string)message.GetValue(form) : form.Name);
                    // BeginInvoke runs the answer after this tick returns, so a handler that
                    // clicks or opens more dialogs does not run inside the timer's event.
                    form.BeginInvoke((Action)(() =>
                    {
                        if (dialogHandler == null || !dialogHandler(form))
                        {
                            // Setting DialogResult closes the modal form without clicking any of
                            // its buttons, so a SettingsForm answered this way saves nothing.
                            form.DialogResult = DialogResult.Yes;
                        }
                    }));
                }
            };
            answerer.Start();
        }
        // Each Open builds a new MainForm, which reads the settings just written. DoEvents runs
        // the queued messages before the test goes on.
        MainForm main = new MainForm();
        main.Show();
        Application.DoEvents();
        return main;
    }

    /// <summary>
    /// port is an object so that both a port string and an int taken from a listener can be passed.
    /// </summary>
    static void WriteSettings(object port, string path, string security)
    {
        File.WriteAllText(Path.Combine(AppDir, "FTP_Server_Config.xml"), string.Format(
            "<FTP_Server><HostIPAddress /><Port>{0}</Port><Path>{1}</Path><Security>{2}</Security></FTP_Server>", port, path, security));
    }

    /// <summary>
    /// Reads a private instance field by name. A wrong name makes GetField return null, and the
    /// call then throws.
    /// </summary>
    static T Field<T>(object owner, string name)
    {
        return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    static void Click(MainForm main, string item)
    {
        // PerformClick raises the item's Click without the menu being open.
        Field<ToolStripMenuItem>(main, item).PerformClick();
    }

    static bool Checked(MainForm main, string item)
    {
        return Field<ToolStripMenuItem>(main, item).Checked;
    }

    /// <summary>
    /// Reads the file directly, so a missing element throws instead of reading as empty the way
    /// XMLFile_Controller would.
    /// </summary>
    static string Setting(string name)
    {
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.Load(Path.Combine(AppDir, "FTP_Server_Config.xml"));
        return xmlDoc.DocumentElement.SelectSingleNode(name).InnerText;
    }

    static string Sc(string command)
    {
        // Inside the child, GetTempPath returns the TMPDIR the parent set, so this call runs with
        // the same TMPDIR as the rest of the test.
        return Shell.Run(Path.GetTempPath(), "sc.exe", command + " " + Service);
    }

    static string FreePort()
    {
        // Port 0 lets the system pick a free port. Stopping the listener frees it again, so the
        // port is free on return but not reserved.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port.ToString();
    }

    /// <summary>
    /// Must match the warning text exactly, because seen records messages verbatim.
    /// </summary>
    static string PortTaken(object port)
    {
        return string.Format("이미 {0}번 포트가 사용되고 있습니다. 포트 번호를 변경해 주십시오.", port);
    }

    #endregion

    [Fact]
    public void StartUpWithSecurityOffStoresTheHostIPCreatesTheFolderAndStartsTheService()
    {
        if (InOwnProcess()) return;

        MainForm main = Open(FreePort(), Folder, "Off");

        // With security Off and a free port, start-up shows no dialog at all.
        Assert.Empty(seen);
        // The host IP was written empty, so a non-empty value shows that start-up stored one.
        Assert.NotEqual(string.Empty, Setting("HostIPAddress"));
        Assert.True(Directory.Exists(Folder));
        Assert.Contains("RUNNING", Sc("query"));
        Assert.True(Checked(main, "startToolStripMenuItem"));
    }

    [Fact]
    public void StartUpWithSecurityOnOrThePortTakenOpensSettingsInstead()
    {
        if (InOwnProcess()) return;

        Open(FreePort(), Folder, "On");
        // With security On, start-up opens only the settings dialog. The timer closes it with Yes,
        // which saves nothing, and the service stays down.
        Assert.Equal(new[] { "SettingsForm" }, seen);
        Assert.DoesNotContain("RUNNING", Sc("query"));

        // Port 0 on all addresses gives a port that really is taken. This listener stays open
        // until the child process ends.
        TcpListener other = new TcpListener(IPAddress.Any, 0);
        other.Start();
        int port = ((IPEndPoint)other.LocalEndpoint).Port;
        // Cleared so that the second Open's dialogs are compared on their own.
        seen.Clear();
        Open(port.ToString(), Folder, "Off");
        Assert.Equal(new[] { PortTaken(port), "SettingsForm" }, seen);
        Assert.DoesNotContain("RUNNING", Sc("query"));
    }

    [Fact]
    public void StartMenuStartsTheServiceOnceAFolderIsSetAndThePortIsFree()
    {
        if (InOwnProcess()) return;

        MainForm main = Open(FreePort(), string.Empty, "Off");
        Click(main, "startToolStripMenuItem");
        // seen was not cleared after Open, so this list holds the dialogs of start-up and of the
        // click together.
        Assert.Equal(new[] { FolderMissing, FolderMissing }, seen);
        Assert.DoesNotContain("RUNNING", Sc("query"));

        TcpListener other = new TcpListener(IPAddress.Any, 0);
        other.Start();
        int port = ((IPEndPoint)other.LocalEndpoint).Port;
        WriteSettings(port, Folder, "Off");
        seen.Clear();
        Click(main, "startToolStripMenuItem");
        // The listener is closed before the next clicks, so the same port is free for them. The
        // click above has already returned, with its dialogs answered.
        other.Stop();
        Assert.Equal(new[] { PortTaken(port), "SettingsForm" }, seen);

        seen.Clear();
        Click(main, "startToolStripMenuItem");
        Click(main, "startToolStripMenuItem");
        // The second click on a running service must report that it is already started instead of
        // starting it again.
        Assert.Equal(new[] { "서비스가 시작되었습니다.", "서비스가 이미 시작되었습니다." }, seen);
        Assert.Contains("RUNNING", Sc("query"));
        Assert.True(Checked(main, "startToolStripMenuItem"));
    }

    [Fact]
    public void StopMenuStopsTheServiceAndSaysWhenItIsAlreadyStopped()
    {
        if (InOwnProcess()) return;

        MainForm main = Open(FreePort(), Folder, "Off");
        Click(main, "stopToolStripMenuItem");
        // The second stop must likewise only report that the service is already stopped.
        Click(main, "stopToolStripMenuItem");

        Assert.Equal(new[] { "서비스가 중지되었습니다.", "서비스가 이미 중지되었습니다." }, seen);
        Assert.Contains("STOPPED", Sc("query"));
        Assert.True(Checked(main, "stopToolStripMenuItem"));
        Assert.False(Checked(main, "startToolStripMenuItem"));
    }

    [Fact]
    public void HoveringFTPServerShowsTheServicesRealState()
    {
        if (InOwnProcess()) return;

        MainForm main = Open(FreePort(), Folder, "Off");
        ToolStripMenuItem ftpServer = Field<ToolStripMenuItem>(main, "fTPServerToolStripMenuItem");
        MethodInfo onMouseEnter = typeof(ToolStripItem).GetMethod("OnMouseEnter", BindingFlags.NonPublic | BindingFlags.Instance);
        // The menu is opened first, as it is when a user hovers over an item.
        Field<ContextMenuStrip>(main, "TrayContext").Show(0, 0);
        // The service is stopped behind the app's back. The checks below can pass only if hovering
        // queries the real state rather than keeping the last menu choice.
        Sc("stop");
        Thread.Sleep(1000);

        // OnMouseEnter is protected, so it is called by reflection to raise MouseEnter the way a
        // hover does.
        onMouseEnter.Invoke(ftpServer, new object[] { EventArgs.Empty });
        Assert.True(Checked(main, "stopToolStripMenuItem"));
        Assert.False(Checked(main, "startToolStripMenuItem"));

        Sc("start");
        onMouseEnter.Invoke(ftpServer, new object[] { EventArgs.Empty });
        Assert.True(Checked(main, "startToolStripMenuItem"));
        Assert.False(Checked(main, "stopToolStripMenuItem"));
    }

    [Fact]
    public void SettingsSavesTheValuesAndRestartsTheServiceOnTheNewPort()
    {
        if (InOwnProcess()) return;

        string oldPort = FreePort();
        string newPort = FreePort();
        string portAfterRefusal = null;
        MainForm main = Open(oldPort, Folder, "Off");
        // Runs inside the open settings dialog. A second Settings click must not open another
        // dialog, since seen lists SettingsForm only once. A non-numeric port must then be
        // refused, and valid values saved, which restarts the service and closes the form.
        dialogHandler = form =>
        {
            if (!(form is SettingsForm))
            {
                return false;
            }
            Click(main, "settingToolStripMenuItem");
            Field<TextBox>(form, "portTextBox").Text = "21a";
            Field<Button>(form, "saveButton").PerformClick();
            // Read right after the refused save. It must still be the old port, which shows
            // nothing was written.
            portAfterRefusal = Setting("Port");

            Field<TextBox>(form, "hostIPTextBox").Text = "127.0.0.1";
            Field<TextBox>(form, "portTextBox").Text = newPort;
            Field<ComboBox>(form, "securityComboBox").SelectedItem = "On";
            Field<Button>(form, "saveButton").PerformClick();
            return true;
        };
        Click(main, "settingToolStripMenuItem");

        // The restart's success message comes last. A refused port writes nothing, and no second
        // dialog opens.
        Assert.Equal(new[] { "SettingsForm", "'포트 번호'는 숫자로 입력해 주십시오.", "서비스가 시작되었습니다." }, seen);
        Assert.Equal(oldPort, portAfterRefusal);
        Assert.Equal(new[] { "127.0.0.1", newPort, Folder, "On" }, new[] { "HostIPAddress", "Port", "Path", "Security" }.Select(Setting));
        string greeting = null;
        // The restarted service may need a moment to listen. This tries up to 20 connects 250 ms
        // apart, and each refused connect throws SocketException.
        for (int tries = 0; greeting == null && tries < 20; tries++)
        {
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", int.Parse(newPort)))
                {
                    greeting = new StreamReader(client.GetStream()).ReadLine();
                }
            }
            catch (SocketException)
            {
                Thread.Sleep(250);
            }
        }
        // A 220 reply shows that the service answers on the newly saved port.
        Assert.StartsWith("220 ", greeting);
    }

    [Fact]
    public void HelpShowsWhatEachMenuItemDoesOnceAtATime()
    {
        if (InOwnProcess()) return;

        string helpText = null;
        MainForm main = Open(FreePort(), Folder, "Off");
        dialogHandler = form =>
        {
            // Clicking Help while the help dialog is open must not open a second one, since seen
            // expects HelpForm once.
            Click(main, "helpToolStripMenuItem");
            helpText = Field<Label>(form, "helpLabel").Text;
            Field<Button>(form, "okButton").PerformClick();
            return true;
        };
        Click(main, "helpToolStripMenuItem");

        Assert.Equal(new[] { "HelpForm" }, seen);
        Assert.Contains("FTP Server > Stop", helpText);
        // The OK button closed the dialog, so no HelpForm is left open.
        Assert.Empty(Application.OpenForms.OfType<HelpForm>());
    }

    [Fact]
    public void ExitAsksClosesAndLogsTheClose()
    {
        if (InOwnProcess()) return;

        string logs = Path.Combine(AppDir, "Logs");
        // Logs is cleared first so that Single below finds only this run's file.
        if (Directory.Exists(logs))
        {
            Directory.Delete(logs, true);
        }
        MainForm main = Open(FreePort(), Folder, "Off");
        Click(main, "exitToolStripMenuItem");

        Assert.Equal(new[] { "'SYTEBEX FTP Server App'을 끝내시겠습니까?" }, seen);
        Assert.True(main.IsDisposed);
        // Closing the form must write a line naming MainForm_FormClosed to the day's log file.
        Assert.Contains("MainForm.MainForm_FormClosed() - SYTEBEX FTP Server Application Close!!", File.ReadAllText(Directory.GetFiles(logs).Single()));
    }

    [Fact]
    public void SetFirewallAddsThenDeletesTheServicesRule()
    {
        if (InOwnProcess()) return;

        string svcPath = Path.Combine(AppDir, "FTP_Server_Svc.exe");
        MainForm main = Open(FreePort(), Folder, "Off");

        // Each call must return true. netsh's rule list must name the program after the add and no
        // longer name it after the delete.
        Assert.True(main.SetFirewall(svcPath, "SYTEBEX FTP Server", true));
        Assert.Contains("Program: " + svcPath, Shell.Run(Path.GetTempPath(), "netsh", "advfirewall firewall show rule name=all"));
        Assert.True(main.SetFirewall(svcPath, "SYTEBEX FTP Server", false));
        Assert.DoesNotContain(svcPath, Shell.Run(Path.GetTempPath(), "netsh", "advfirewall firewall show rule name=all"));
    }
}
