/*
 * Runs as a custom installer action. After install it signs the two executables with the tool and
 * certificate in the CodeSign folder, deletes that folder, adds Start Menu shortcuts, replaces the
 * firewall rule for the service executable and starts the app. Before uninstall it removes that
 * rule, kills the app and service processes, and deletes the Logs and Start Menu folders. All
 * paths are built from the folder holding this assembly, so the executables, icons and CodeSign
 * folder must sit beside it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace Install
{
    [RunInstaller(true)]
    public partial class Installer1 : Installer
    {
        /// <summary>
        /// Names both the Start Menu subfolder and the firewall rule, so install and uninstall find
        /// the same folder and rule through it.
        /// </summary>
        const string productName = "SYTEBEX FTP Server";
        /// <summary>
        /// Used as a prefix with StartsWith against running process names during uninstall.
        /// </summary>
        const string appProcessName = "FTP_Server_App";
        const string appExeFile = "FTP_Server_App.exe";
        const string uninstallExeFile = "Uninstall.exe";
        const string appLnkFile = "FTP_Server_App.lnk";
        const string uninstallLnkFile = "Uninstall.lnk";
        const string appIcoFile = "scanner.ico";
        const string uninstallIcoFile = "scanner_delete.ico";

        const string appDescription = "SYTEBEX FTP Server 설정";
        const string uninstallDescription = "SYTEBEX FTP Server 제거";

        public Installer1()
        {
            InitializeComponent();
        }

        protected override void OnAfterInstall(IDictionary savedState)
        {
            base.OnAfterInstall(savedState);

            // Install folder, taken from this assembly's location; every file path below is joined
            // onto it.
            string currentPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            // Both signing calls must run before the CodeSign folder is deleted, because
            // signtool.exe and cert.pfx are read from it.
            SetCodeSign(currentPath, appExeFile);
            SetCodeSign(currentPath, uninstallExeFile);

            // SIGN FILE 지우기
            if (Directory.Exists(Path.Combine(currentPath, "CodeSign")))
            {
                Directory.Delete(Path.Combine(currentPath, "CodeSign"), true);
            }

            // shortcut 등록
            Thread.Sleep(1000);
            // Shortcuts go into a Start Menu subfolder named productName, which OnBeforeUninstall
            // deletes as a whole.
            CreateShortCut(currentPath, appLnkFile, appExeFile, appIcoFile, appDescription);
            CreateShortCut(currentPath, uninstallLnkFile, uninstallExeFile, uninstallIcoFile, uninstallDescription);


            // FIREWALL 등록
            String svcName = System.IO.Path.Combine(currentPath, "FTP_Server_Svc.exe");

            // Ticks are 100 ns, so 20,000,000 ticks divided by TicksPerMillisecond (10,000) gives
            // 2000 ms. The loop issues the delete command again and again for just over two
            // seconds, and each pass waits for cmd.exe to exit.
            long t1 = DateTime.Now.Ticks;
            while (true)
            {
                long t2 = DateTime.Now.Ticks;

                double diff = (t2 - t1) / (double)TimeSpan.TicksPerMillisecond;
                if (diff > 2000)
                {
                    break;
                }

                SetFirewall(svcName, productName, false);
            }
            // A single add follows the repeated deletes, allowing inbound traffic for the service
            // executable under the product name.
            SetFirewall(svcName, productName, true);

            // The app started below inherits this as its working directory.
            Directory.SetCurrentDirectory(currentPath);

            Process.Start(Path.Combine(currentPath, appExeFile));
        }

        /// <summary>
        /// Order: firewall rule, processes, Logs, Start Menu folder, then the base uninstall step.
        /// </summary>
        protected override void OnBeforeUninstall(IDictionary savedState)
        {
            string currentPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            String svcName = System.IO.Path.Combine(currentPath, "FTP_Server_Svc.exe");

            // FIREWALL 삭제
            SetFirewall(svcName, productName, false);

            // process kill
            foreach (Process process in Process.GetProcesses())
            {
                // A prefix match, so any process whose name begins with these characters is
                // killed, not just an exact name.
                if (process.ProcessName.StartsWith(appProcessName))
                {
                    process.Kill();
                }
                if (process.ProcessName.StartsWith("FTP_Server_Svc"))
                {
                    process.Kill();
                }
            }

            // Recursive delete removes the whole Logs folder with everything in it.
            if (Directory.Exists(currentPath + @"\Logs"))
            {
                Directory.Delete(currentPath + @"\Logs", true);
            }

            {
                // shortcut 삭제
                string menuPath = System.Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
                // Same path CreateShortCut builds, so both shortcuts go with the folder.
                menuPath = Path.Combine(menuPath, productName);

                if (Directory.Exists(menuPath))
                {
                    Directory.Delete(menuPath, true);
                }

                base.OnBeforeUninstall(savedState);
            }
        }


        /// <summary>
        /// In the signtool command, {0} is the CodeSign folder, {1} the timestamp server and {2}
        /// the file to sign. It returns true whenever cmd.exe starts and exits, whatever signtool
        /// did, because the exit code and output are never read.
        /// </summary>
        public bool SetCodeSign(string rootPath, string appName)
        {
            String signPath = Path.Combine(rootPath, "CodeSign");
            String appFile = Path.Combine(rootPath, appName);
            string cmd = string.Format("\"{0}\\signtool.exe\" sign /f \"{0}\\cert.pfx\" /p \"<CERT_PASSWORD>\" /t \"{1}\" \"{2}\"", signPath, "http://timestamp.verisign.com/scripts/timestamp.dll", appFile);

            try
            {
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                startInfo.CreateNoWindow = true;
                startInfo.FileName = "cmd.exe";
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardInput = true;
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;
                startInfo.Verb = "runas";

                using (System.Diagnostics.Process process = new System.Diagnostics.Process())
                {
                    process.EnableRaisingEvents = false;
                    process.StartInfo = startInfo;

                    process.StartInfo.Verb = "runas";
                    process.Start();
                    // Closing standard input after one command line makes cmd.exe run it and then
                    // exit, which is what lets WaitForExit return.
                    process.StandardInput.Write(cmd + System.Environment.NewLine);
                    process.StandardInput.Close();
                    process.WaitForExit();
                    process.Close();
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes lnkName into the Start Menu product folder, with target and icon resolved inside
        /// rootPath. It returns false only if COM creation or Save throws; directory creation sits
        /// outside the try, so its exceptions reach the caller.
        /// </summary>
        public bool CreateShortCut(string rootPath, string lnkName, string exeFile, string icoFile, string description)
        {
            string menuPath = System.Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
            menuPath = Path.Combine(menuPath, productName);

            if (!Directory.Exists(menuPath))
            {
                Directory.CreateDirectory(menuPath);
            }

            // COM으로 Shortcut 생성하기
            try
            {
                // Windows Script Host COM object; CreateShortcut gives an unsaved shortcut that
                // exists on disk only after Save.
                IWshRuntimeLibrary.WshShell wsh = new IWshRuntimeLibrary.WshShell();
                IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(Path.Combine(menuPath, lnkName));

                shortcut.TargetPath = Path.Combine(rootPath, exeFile);
                shortcut.Description = description;
                shortcut.IconLocation = Path.Combine(rootPath, icoFile);
                shortcut.Save();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// In each template, {0} is the program path and {1} the rule name. The legacy delete
        /// template uses only {0}.
        /// </summary>
        public bool SetFirewall(string fullpath, string name, bool enable)
        {
            string strCmd = string.Empty;
            string strCmdVista = string.Empty;

            if (enable == true)
            {
                strCmd = "netsh firewall add allowedprogram \"{0}\" \"{1}\" ENABLE";
                strCmdVista = "netsh advfirewall firewall add rule name=\"{1}\" dir=in action=allow program=\"{0}\" enable=yes";
            }
            else
            {
                strCmd = "netsh firewall delete allowedprogram \"{0}\"";
                strCmdVista = "netsh advfirewall firewall delete rule name=\"{1}\" program=\"{0}\"";
            }

            try
            {
                string cmd = strCmd;

                // Major version 6 or higher selects the advfirewall syntax. For example, 10.0 uses
                // advfirewall and 5.1 uses the older netsh firewall form.
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    cmd = strCmdVista;
                }

                cmd = string.Format(cmd, fullpath, name);

                using (System.Diagnostics.Process p = new System.Diagnostics.Process())
                {
                    System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                    startInfo.CreateNoWindow = true;
                    startInfo.FileName = "cmd.exe";
                    startInfo.UseShellExecute = false;
                    startInfo.RedirectStandardInput = true;
                    startInfo.RedirectStandardOutput = true;
                    startInfo.RedirectStandardError = true;

                    p.EnableRaisingEvents = false;
                    p.StartInfo = startInfo;

                    p.Start();
                    // Same standard-input pattern as SetCodeSign: one line, then close, so cmd.exe
                    // exits after netsh.
                    p.StandardInput.Write(cmd + System.Environment.NewLine);
                    p.StandardInput.Close();
                    p.WaitForExit();
                    p.Close();
                }
            }
            catch (Exception)
            {
                // False only when starting or feeding cmd.exe throws; a failing netsh command
                // still returns true.
                return false;
            }

            return true;
        }
    }
}
