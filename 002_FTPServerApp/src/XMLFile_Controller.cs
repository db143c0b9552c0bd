using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

namespace FTP_Server_App
{
    /// <summary>
    /// Reads and writes the settings file beside the program. Each setting is one element under the
    /// root, read by its name. Errors go to the log.
    /// </summary>
    public class XMLFile_Controller
    {
        public LogWriter LogSet;
        private string xmlPath = Path.Combine(Application.StartupPath, "FTP_Server_Config.xml");
        private string productName = Application.ProductName;
        private string className;

        #region SYTEBEX FTP Server 설정 파일 호출

        public XMLFile_Controller()
        {
            className = this.GetType().Name;
        }

        #endregion


        #region SYTEBEX FTP Server 설정 파일 관리

        /// <summary>
        /// Returns an empty string when the value is missing or empty, or the file cannot be read.
        /// </summary>
        public string loadXmlFile(string name)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(xmlPath);

                XmlNode node = xmlDoc.DocumentElement.SelectSingleNode(name);
                if (node != null)
                {
                    return node.InnerText.Trim();
                }
            }
            catch (Exception ex)
            {
                LogSet.Log(string.Format("[{0}] {1}.{2}() - Exception : {3}", productName, className, MethodInfo.GetCurrentMethod().Name, ex.Message));
            }

            return string.Empty;
        }

        public void modifyXmlFile(string name, string value)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(xmlPath);

                XmlNode node = xmlDoc.DocumentElement.SelectSingleNode(name);
                if (node == null)
                {
                    node = xmlDoc.DocumentElement.AppendChild(xmlDoc.CreateElement(name));
                }
                node.InnerText = value;
                xmlDoc.Save(xmlPath);
            }
            catch (Exception ex)
            {
                LogSet.Log(string.Format("[{0}] {1}.{2}() - Exception : {3}", productName, className, MethodInfo.GetCurrentMethod().Name, ex.Message));
            }
        }

        #endregion
    }
}
