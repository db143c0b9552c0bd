/*
 * Runs sc.exe for one named service and judges the result by searching its text output. A query is
 * searched for a state word such as RUNNING or STOPPED, or for the code 1060, which sc reports for
 * a service that is not installed. Starting and stopping both go through ChangeState. ChangeState
 * issues the command and then queries again every 250 ms until the wanted word shows up. The
 * service name and binary path are fixed when the object is built. LogSet is a public field that
 * the caller has to assign, because every failure branch writes through it.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace FTP_Server_App
{
    /// <summary>
    /// Drives the Windows service through sc.exe. A start or stop waits a bounded time for the state
    /// it asked for, and a start first registers the service with svcPath when it is not installed.
    /// Failures are logged and return false.
    /// </summary>
    public class Service_Controller
    {
        private const string ERROR_SERVICE_DOES_NOT_EXIST = "1060";
        /// <summary>
        /// The wait in milliseconds. It is polled in 250 ms steps, so at most 40 queries are made:
        /// 0, 250, … 9750.
        /// </summary>
        private const int waitTimeout = 10000;

        public LogWriter LogSet;
        private string serviceName;
        private string svcPath;
        private string productName = Application.ProductName;
        private string className;

        #region SYTEBEX FTP Server Service 호출

        public Service_Controller(string serviceName, string svcPath)
        {
            this.serviceName = serviceName;
            this.svcPath = svcPath;
            className = this.GetType().Name;
        }

        #endregion


        #region SYTEBEX FTP Server Service 관리

        public bool IsServiceStarted()
        {
            try
            {
                // This is a plain substring test on sc's whole output. If running sc throws, the
                // exception is logged and the service counts as not started.
                return QueryService().Contains("RUNNING");
            }
            catch (Exception ex)
            {
                LogSet.Log(string.Format("[{0}] {1}.{2}() - Exception : {3}", productName, className, MethodInfo.GetCurrentMethod().Name, ex.Message));
                return false;
            }
        }

        public bool startService()
        {
            return ChangeState("start", "RUNNING");
        }

        public bool stopService()
        {
            return ChangeState("stop", "STOPPED");
        }

        private bool ChangeState(string command, string state)
        {
            try
            {
                if (command.Equals("start") && QueryService().Contains(ERROR_SERVICE_DOES_NOT_EXIST))
                {
                    // "binPath=" needs the space after the equals sign for sc to read it. The path
                    // is quoted so that spaces in it survive. The output of create is not checked;
                    // a failed create shows only as the start that follows never reaching RUNNING.
                    ScCommand(string.Format("create {0} binPath= \"{1}\"", serviceName, svcPath));
                }

                string output = ScCommand(command + " " + serviceName);

                // The first query runs before any sleep, so a state that is already reached
                // returns at once.
                for (int waited = 0; waited < waitTimeout; waited += 250)
                {
                    if (QueryService().Contains(state))
                    {
                        return true;
                    }
                    Thread.Sleep(250);
                }
                // This is reached only on a timeout. The text logged here is sc's reply to the
                // start or stop command itself, not the last query.
                LogSet.Log(string.Format("[{0}] {1}.{2}() - {3} {4} : {5}", productName, className, MethodInfo.GetCurrentMethod().Name, command, serviceName, output.Trim()));
            }
            catch (Exception ex)
            {
                LogSet.Log(string.Format("[{0}] {1}.{2}() - Exception : {3}", productName, className, MethodInfo.GetCurrentMethod().Name, ex.Message));
            }

            return false;
        }

        private string QueryService()
        {
            return ScCommand("query " + serviceName);
        }

        private string ScCommand(string arguments)
        {
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.CreateNoWindow = true;
            psi.FileName = "sc.exe";
            psi.Arguments = arguments;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;

            using (Process process = new Process())
            {
                process.StartInfo = psi;
                process.Start();

                // All output is read before WaitForExit, so sc cannot block on a full pipe while
                // this thread waits for it to exit.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        #endregion
    }
}
