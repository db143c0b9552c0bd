using System;
using System.IO;
using System.Windows.Forms;

namespace FTP_Server_App
{
    /// <summary>
    /// Appends each line, with its time, to a daily file in the Logs folder beside the program.
    /// Installer1 deletes that folder on uninstall.
    /// </summary>
    public class LogWriter
    {
        #region SYTEBEX FTP Server Application 로그

        public void Log(string message)
        {
            string logPath = Path.Combine(Application.StartupPath, "Logs");

            Directory.CreateDirectory(logPath);
            File.AppendAllText(Path.Combine(logPath, DateTime.Now.ToString("yyyyMMdd") + ".log"),
                string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, message, Environment.NewLine));
        }

        #endregion
    }
}
