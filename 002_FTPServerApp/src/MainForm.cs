/*
 * Runs a hidden tray application that checks, starts, stops and restarts a Windows service, and
 * keeps the Start and Stop menu checks in line with the service's real state. On load it builds
 * the XML settings controller and the service controller. If the service is already running, it
 * only sets the menu checks. Otherwise it fills in a missing host address, makes sure the
 * configured TCP port is free, and creates the shared folder before starting the service, unless
 * the Security setting is On, in which case it opens the settings dialog. Menu clicks go through
 * FTPServer_Start, FTPServer_Stop and FTPServer_State, and the network helpers find a local IPv4
 * address and run netsh to add or remove firewall rules.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.ServiceProcess;
using System.ComponentModel;
using System.Threading;


namespace FTP_Server_App
{
    /// <summary>
    /// Tray-only form that drives the Windows service "SYTEBEX_FTP_Server". It never shows a window
    /// of its own, and every action goes through svcControl and the XML settings read by
    /// xmlControl.
    /// </summary>
    public class MainForm : Form
    {
        private IContainer components;
        private NotifyIcon TrayIcon;
        private ContextMenuStrip TrayContext;
        private ToolStripMenuItem fTPServerToolStripMenuItem;
        private ToolStripMenuItem startToolStripMenuItem;
        private ToolStripMenuItem stopToolStripMenuItem;
        private ToolStripMenuItem settingToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;
        /// <summary>
        /// One logger is created in MainForm_Load and handed to both controllers through LogSet, so
        /// the form and the controllers write through the same instance.
        /// </summary>
        private LogWriter Log;
        /// <summary>
        /// Stays null until MainForm_Load builds it, and every service query and command in this
        /// form goes through it.
        /// </summary>
        private Service_Controller svcControl;
        private XMLFile_Controller xmlControl;
        /// <summary>
        /// Set in MainForm_Load and used as the caption of every message box and as the prefix of
        /// every log line.
        /// </summary>
        public string productName;
        public string className;

        /// <summary>
        /// The components container owns the tray icon and its context menu, so disposing it also
        /// removes the icon from the notification area.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.TrayIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.TrayContext = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.fTPServerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.startToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stopToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.settingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.TrayContext.SuspendLayout();
            this.SuspendLayout();
            // 
            // TrayIcon
            // 
            this.TrayIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.TrayIcon.BalloonTipText = "SYTEBEX FTP Server is running in background";
            this.TrayIcon.BalloonTipTitle = "SYTEBEX FTP Server";
            this.TrayIcon.ContextMenuStrip = this.TrayContext;
            this.TrayIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("TrayIcon.Icon")));
            this.TrayIcon.Text = "SYTEBEX FTP Server";
            this.TrayIcon.Visible = true;
            // 
            // TrayContext
            // 
            this.TrayContext.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fTPServerToolStripMenuItem,
            this.settingToolStripMenuItem,
            this.helpToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.TrayContext.Name = "TrayContext";
            this.TrayContext.Size = new System.Drawing.Size(153, 114);
            this.TrayContext.Text = "SYTEBEX FTP Server";
            // 
            // fTPServerToolStripMenuItem
            // 
            this.fTPServerToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.startToolStripMenuItem,
            this.stopToolStripMenuItem});
            this.fTPServerToolStripMenuItem.Name = "fTPServerToolStripMenuItem";
            this.fTPServerToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.fTPServerToolStripMenuItem.Text = "FTP Server";
            this.fTPServerToolStripMenuItem.MouseEnter += new System.EventHandler(this.fTPServerToolStripMenuItem_MouseEnter);
            // 
            // startToolStripMenuItem
            // 
            this.startToolStripMenuItem.Name = "startToolStripMenuItem";
            this.startToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.startToolStripMenuItem.Text = "Start";
            this.startToolStripMenuItem.Click += new System.EventHandler(this.startToolStripMenuItem_Click);
            // 
            // stopToolStripMenuItem
            // 
            this.stopToolStripMenuItem.Name = "stopToolStripMenuItem";
            this.stopToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.stopToolStripMenuItem.Text = "Stop";
            this.stopToolStripMenuItem.Click += new System.EventHandler(this.stopToolStripMenuItem_Click);
            // 
            // settingToolStripMenuItem
            // 
            this.settingToolStripMenuItem.Name = "settingToolStripMenuItem";
            this.settingToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.settingToolStripMenuItem.Text = "설   정";
            this.settingToolStripMenuItem.Click += new System.EventHandler(this.settingToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.helpToolStripMenuItem.Text = "도움말";
            this.helpToolStripMenuItem.Click += new System.EventHandler(this.helpToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.exitToolStripMenuItem.Text = "나가기";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // MainForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(267, 78);
            this.ControlBox = false;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.Opacity = 0;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "SYTEBEX FTP Server";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.TrayContext.ResumeLayout(false);
            this.ResumeLayout(false);

        }


        #region SYTEBEX FTP Server Application Form 호출

        /// <summary>
        /// Only the designer controls are built here; the logger and the two controllers are
        /// created later, in MainForm_Load.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
        }

        #endregion


        #region SYTEBEX FTP Server Application Form (Process Events)

        private void MainForm_Load(object sender, EventArgs e)
        {
            // The logger is created before the try block so that the catch below can always log.
            Log = new LogWriter();
            productName = Application.ProductName;
            className = this.GetType().Name;

            try
            {
                xmlControl = new XMLFile_Controller();
                xmlControl.LogSet = Log;

                // The startup folder is stored as RootPath and saved, and the service executable
                // path is built from it right after.
                Properties.Settings.Default.RootPath = Application.StartupPath;
                Properties.Settings.Default.Save();

                string svcPath = Properties.Settings.Default.RootPath + @"\FTP_Server_Svc.exe";

                svcControl = new Service_Controller("SYTEBEX_FTP_Server", svcPath);
                svcControl.LogSet = Log;

                Thread.Sleep(500);

                // A service that is already running only has its menu checks set, so its settings
                // and folder are left untouched.
                if (IsFTPSrv_Started())
                {
                    FTPServer_State(true);
                }
                else
                {
                    FTPServer_State(false);

                    // An empty HostIPAddress is filled in with the IPv4 address of the first
                    // gateway-backed Ethernet or Wi-Fi adapter, or else with the last IPv4 address
                    // from DNS. The result is written back so that later launches read it, and it
                    // is written back even when both lookups return an empty string.
                    string hostIP = xmlControl.loadXmlFile("HostIPAddress");
                    if (hostIP.Equals(string.Empty))
                    {
                        hostIP = GetPhysicalIPAdress();
                        if (hostIP.Equals(string.Empty))
                        {
                            hostIP = GetHostIPv4Address;
                        }
                        xmlControl.modifyXmlFile("HostIPAddress", hostIP);
                    }

                    string port = xmlControl.loadXmlFile("Port");
                    // A Port value that is not a number makes int.Parse throw, which ends up in
                    // the catch below and is logged and shown as an error.
                    if (tcpPortCheck(int.Parse(port)))
                    {
                        // The value must be exactly "On". In that case the service is not started
                        // automatically; after a five-second pause the settings dialog opens
                        // instead.
                        if (xmlControl.loadXmlFile("Security").Equals("On"))
                        {
                            Thread.Sleep(5000);
                            settingToolStripMenuItem_Click(sender, e);
                        }
                        else // 보안 Off
                        {
                            // When the folder can't be made, CreateDirectory has already shown its
                            // own message, and the service is left stopped.
                            if (CreateDirectory())
                            {
                                if (svcControl.startService())
                                {
                                    FTPServer_State(true);
                                }
                                else
                                {
                                    FTPServer_State(false);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A busy port does not start the service; the settings dialog opens so the
                        // number can be changed.
                        MessageBox.Show(string.Format("이미 {0}번 포트가 사용되고 있습니다. 포트 번호를 변경해 주십시오.", port), productName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        settingToolStripMenuItem_Click(sender, e);
                    }
                }
            }
            catch (Exception ex)
            {
                // Produces a line such as "[<product>] MainForm.MainForm_Load() - Exception :
                // <message>", taking the method name from reflection.
                Log.Log(string.Format("[{0}] {1}.{2}() - Exception : {3}", productName, className, MethodInfo.GetCurrentMethod().Name, ex.Message));
                MessageBox.Show(ex.Message, productName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void MainForm_Shown(object sender, EventArgs e)
        {
            // The form already has zero opacity, starts minimized and is kept off the taskbar;
            // hiding it after its first showing leaves only the tray icon. Load runs before Shown,
            // so any dialog opened during Load appears before this.
            this.Hide();
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            Log.Log(string.Format("[{0}] {1}.{2}() - SYTEBEX FTP Server Application Close!!", productName, className, MethodInfo.GetCurrentMethod().Name));
        }

        #endregion


        #region SYTEBEX FTP Server Application Tray Menu Items (Process Events)

        private void startToolStripMenuItem_Click(object sender, EventArgs e)
        {
            FTPServer_Start(sender, e);
        }

        private void stopToolStripMenuItem_Click(object sender, EventArgs e)
        {
            FTPServer_Stop();
        }

        /// <summary>
        /// The dialog receives this form, the shared logger and the XML controller. If a form with
        /// the same Name is already open, Search brings that one forward and no second dialog is
        /// shown. The using block disposes the new instance either way.
        /// </summary>
        private void settingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (SettingsForm settingsForm = new SettingsForm(this, Log, xmlControl))
            {
                if (Search(settingsForm.Name))
                {
                    settingsForm.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Uses the same single-instance check as the settings dialog.
        /// </summary>
        private void helpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (HelpForm helpForm = new HelpForm())
            {
                if (Search(helpForm.Name))
                {
                    helpForm.ShowDialog();
                }
            }
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Only a Yes answer closes the form, and closing raises FormClosed, which logs the
            // exit.
            if (MessageBox.Show("'SYTEBEX FTP Server App'을 끝내시겠습니까?", productName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                Close();
            }
        }

        /// <summary>
        /// The checks are refreshed each time the pointer enters the submenu, so they show the
        /// service as it is now, even if it was started or stopped outside this app.
        /// </summary>
        private void fTPServerToolStripMenuItem_MouseEnter(object sender, EventArgs e)
        {
            if (IsFTPSrv_Started())
            {
                FTPServer_State(true);
            }
            else
            {
                FTPServer_State(false);
            }
        }

        #endregion


        #region SYTEBEX FTP Server Application 중복 실행 방지

        /// <summary>
        /// Returns true when no open form has this Name. When a match is found, it brings that form
        /// to the front, focuses it and returns false. A newly constructed form is not in OpenForms
        /// until it is shown, so only an earlier open instance can match.
        /// </summary>
        private static bool Search(string formName)
        {
            foreach (Form frm in Application.OpenForms)
            {
                if (formName.Equals(frm.Name))
                {
                    frm.BringToFront();
                    frm.Focus();
                    return false;
                }
            }
            return true;
        }

        #endregion


        #region SYTEBEX FTP Server Application 관리

        /// <summary>
        /// Passes on the service controller's answer unchanged; every status check in this form
        /// goes through it.
        /// </summary>
        public bool IsFTPSrv_Started()
        {
            if (svcControl.IsServiceStarted())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The port must be a number and free, and the folder must exist, before the service is asked
        /// to start. A wrong or busy port opens the settings dialog so it can be changed.
        /// </summary>
        private void FTPServer_Start(object sender, EventArgs e)
        {
            // Asking to start a running service only warns the user and corrects the checks.
            if (IsFTPSrv_Started())
            {
                MessageBox.Show("서비스가 이미 시작되었습니다.", productName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                FTPServer_State(true);
            }
            else
            {
                string port = xmlControl.loadXmlFile("Port");
                int portNumber;
                // TryParse is used here, so a port that is not a number gets a warning and the
                // settings dialog rather than an exception.
                if (!int.TryParse(port, out portNumber))
                {
                    MessageBox.Show("'포트 번호'는 숫자로 입력해 주십시오.", productName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    FTPServer_State(false);
                    settingToolStripMenuItem_Click(sender, e);
                }
                else if (tcpPortCheck(portNumber))
                {
                    if (CreateDirectory())
                    {
                        if (svcControl.startService())
                        {
                            MessageBox.Show("서비스가 시작되었습니다.", productName, MessageBoxButtons.OK, MessageBoxIcon.None);
                            FTPServer_State(true);
                        }
                        else
                        {
                            MessageBox.Show("서비스 시작에 실패했습니다.", productName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            FTPServer_State(false);
                        }
                    }
                }
                else
                {
                    MessageBox.Show(string.Format("이미 {0}번 포트가 사용되고 있습니다. 포트 번호를 변경해 주십시오.", port), productName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    FTPServer_State(false);
                    settingToolStripMenuItem_Click(sender, e);
                }
            }
        }

        /// <summary>
        /// Runs when Stop is chosen from the menu. Stopping a service that is not running only
        /// warns the user. After a failed stop, Start stays checked because the service is assumed
        /// to be still running.
        /// </summary>
        private void FTPServer_Stop()
        {
            if (IsFTPSrv_Started())
            {
                if (svcControl.stopService())
                {
                    MessageBox.Show("서비스가 중지되었습니다.", productName, MessageBoxButtons.OK, MessageBoxIcon.None);
                    FTPServer_State(false);
                }
                else
                {
                    MessageBox.Show("서비스 중지에 실패했습니다.", productName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    FTPServer_State(true);
                }
            }
            else
            {
                MessageBox.Show("서비스가 이미 중지되었습니다.", productName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                FTPServer_State(false);
            }
        }

        /// <summary>
        /// Skips the running check and the success message. The caller passes whether the service
        /// is running, and false does nothing. After a successful stop it waits 300 ms before
        /// returning.
        /// </summary>
        public void FTPServer_Stop(bool isSvcStart)
        {
            if (isSvcStart)
            {
                if (svcControl.stopService())
                {
                    FTPServer_State(false);
                    Thread.Sleep(300);
                }
                else
                {
                    MessageBox.Show("서비스 중지에 실패했습니다.", productName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    FTPServer_State(true);
                }
            }
        }

        /// <summary>
        /// A running service is stopped and then started again, and a stopped one is just started.
        /// Both paths make the folder first. If the stop fails, the service keeps running and Start
        /// stays checked.
        /// </summary>
        public void FTPServer_ReStart()
        {
            if (IsFTPSrv_Started())
            {
                if (svcControl.stopService())
                {
                    if (CreateDirectory())
                    {
                        if (svcControl.startService())
                        {
                            MessageBox.Show("서비스가 재시작되었습니다.", productName, MessageBoxButtons.OK, MessageBoxIcon.None);
                            FTPServer_State(true);
                        }
                        else
                        {
                            MessageBox.Show("서비스 재시작에 실패했습니다.", productName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            FTPServer_State(false);
                        }
                    }
                }
                else
                {
                    MessageBox.Show("서비스 중지에 실패했습니다.", productName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    FTPServer_State(true);
                }
            }
            else
            {
                if (CreateDirectory())
                {
                    if (svcControl.startService())
                    {
                        MessageBox.Show("서비스가 시작되었습니다.", productName, MessageBoxButtons.OK, MessageBoxIcon.None);
                        FTPServer_State(true);
                    }
                    else
                    {
                        MessageBox.Show("서비스 시작에 실패했습니다.", productName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        FTPServer_State(false);
                    }
                }
            }
        }

        /// <summary>
        /// Exactly one of Start and Stop ends up checked. Both Checked and CheckState are set to
        /// match, for example true gives Start checked and Stop unchecked.
        /// </summary>
        private void FTPServer_State(bool state)
        {
            if (state)
            {
                startToolStripMenuItem.Checked = true;
                startToolStripMenuItem.CheckState = CheckState.Checked;
                stopToolStripMenuItem.Checked = false;
                stopToolStripMenuItem.CheckState = CheckState.Unchecked;
            }
            else
            {
                startToolStripMenuItem.Checked = false;
                startToolStripMenuItem.CheckState = CheckState.Unchecked;
                stopToolStripMenuItem.Checked = true;
                stopToolStripMenuItem.CheckState = CheckState.Checked;
            }
        }

        #endregion


        #region 네트웍 유틸리티

        public static bool tcpPortCheck(int port)
        {
            bool nRet = true;

            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();

            //Get active tcp lintener.
            IPEndPoint[] ipPoints = properties.GetActiveTcpListeners();

            foreach (IPEndPoint inPoint in ipPoints)
            {
                if (inPoint.Port == port)
                {
                    nRet = false;
                    break;
                }
            }

            return nRet;
        }

        /// <summary>
        /// The folder path comes from the XML settings. An empty path gets a warning and returns
        /// false, and a missing folder is created along with any missing parent folders. Any
        /// exception is logged and shown, and the method then returns false.
        /// </summary>
        private bool CreateDirectory()
        {
            try
            {
                string path = xmlControl.loadXmlFile("Path");
                if (path.Equals(string.Empty))
                {
                    MessageBox.Show("'폴더 경로'를 설정해주십시오.", productName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                DirectoryInfo di = new DirectoryInfo(path);
                if (!di.Exists)
                {
                    di.Create();
                }
            }
            catch (Exception ex)
            {
                Log.Log(string.Format("[{0}] {1}.{2}() - Exception : {3}", productName, className, MethodInfo.GetCurrentMethod().Name, ex.Message));
                MessageBox.Show(ex.Message, productName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds or removes an inbound allow rule for a program by running netsh hidden and waiting
        /// for it to exit. The exit code is not read, so true only means netsh ran without
        /// throwing.
        /// </summary>
        public bool SetFirewall(string fullpath, string name, bool enable)
        {
            string firewallCommand = string.Empty;
            string advfirewallCommand = string.Empty;

            if (enable)
            {
                firewallCommand = @"firewall add allowedprogram ""{0}"" ""{1}"" ENABLE";
                advfirewallCommand = @"advfirewall firewall add rule name=""{1}"" dir=in action=allow program=""{0}"" enable=yes";
            }
            else
            {
                firewallCommand = @"firewall delete allowedprogram ""{0}""";
                advfirewallCommand = @"advfirewall firewall delete rule name=""{1}"" program=""{0}""";
            }

            try
            {
                string netcommand = firewallCommand;

                // Windows versions with major number 6 or above use the advfirewall syntax, and
                // older ones use the legacy firewall command.
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    netcommand = advfirewallCommand;
                }
                // Null becomes an empty string, and double quotes are removed because the
                // templates wrap both values in quotes. For example, enabling with path C:\a\b.exe
                // and name X gives: advfirewall firewall add rule name="X" dir=in action=allow
                // program="C:\a\b.exe" enable=yes.
                string safePath = (fullpath ?? string.Empty).Replace("\"", string.Empty);
                string safeName = (name ?? string.Empty).Replace("\"", string.Empty);
                string commandLine = string.Format(netcommand, safePath, safeName);

                ProcessStartInfo psi = new ProcessStartInfo();
                psi.CreateNoWindow = true;
                psi.FileName = "netsh.exe";
                psi.Arguments = commandLine;
                psi.UseShellExecute = false;

                using (Process process = new Process())
                {
                    process.EnableRaisingEvents = false;
                    process.StartInfo = psi;

                    process.Start();
                    process.WaitForExit();
                    process.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Log(string.Format("[{0}] {1}.{2}() - Exception : {3}", productName, className, MethodInfo.GetCurrentMethod().Name, ex.Message));
                MessageBox.Show(ex.Message, productName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the first address that DNS resolution of the local host name gives, whatever its
        /// address family.
        /// </summary>
        public static string GetHostIPAddress()
        {
            IPHostEntry ip = Dns.GetHostByName(Dns.GetHostName());
            return ip.AddressList[0].ToString();
        }

        public static string GetHostIPv4Address
        {
            get
            {
                string ipv4Adr = string.Empty;
                IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
                for (int i = 0; i < host.AddressList.Length; i++)
                {
                    if (host.AddressList[i].AddressFamily.Equals(AddressFamily.InterNetwork))
                    {
                        ipv4Adr = host.AddressList[i].ToString();
                    }
                }
                return ipv4Adr;
            }
        }

        /// <summary>
        /// Walks the adapters in enumeration order and returns the first IPv4 unicast address of an
        /// Ethernet or Wi-Fi adapter whose gateway list has an entry other than 0.0.0.0. It returns
        /// an empty string when no adapter qualifies, and also after logging an exception.
        /// </summary>
        public string GetPhysicalIPAdress()
        {
            try
            {
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    IPInterfaceProperties properties = adapter.GetIPProperties();
                    GatewayIPAddressInformationCollection gatewayIPAddresses = properties.GatewayAddresses;
                    if (gatewayIPAddresses.Count > 0)
                    {
                        foreach (System.Net.NetworkInformation.GatewayIPAddressInformation ipAddressInfo in gatewayIPAddresses)
                        {
                            if ((ipAddressInfo != null) && (!ipAddressInfo.Address.ToString().Equals("0.0.0.0")))
                            {
                                if ((adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211) ||
                                    (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet))
                                {
                                    foreach (UnicastIPAddressInformation ip in adapter.GetIPProperties().UnicastAddresses)
                                    {
                                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                                        {
                                            return ip.Address.ToString();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Log(string.Format("[{0}] {1}.{2}() - Exception : {3}", productName, className, MethodInfo.GetCurrentMethod().Name, ex.Message));

                return string.Empty;
            }

            return string.Empty;
        }

        #endregion
    }
}
