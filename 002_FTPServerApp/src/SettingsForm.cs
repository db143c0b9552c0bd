/*
 * A modal dialog that fills its four fields from the XML settings file when it loads. Saving
 * parses the port, refuses an empty folder path, halts a running service through MainForm and
 * checks that the port is free. It then writes all four values and has MainForm restart the
 * service. The host IP is stored as typed, after trimming, without any check. Cancel or Escape
 * closes the dialog with a Cancel result and touches nothing. An exception while saving is logged
 * and shown in a message box, and the dialog stays open.
 */
using System;
using System.Windows.Forms;
using System.Reflection;


namespace FTP_Server_App
{
    /// <summary>
    /// Edits the settings that MainForm reads (HostIPAddress, Port, Path, Security) and restarts the
    /// service on them. Saving stops a running service first, so that its own port counts as free.
    /// </summary>
    public class SettingsForm : Form
    {
        private Label hostIPLabel;
        private Label portLabel;
        private Label pathLabel;
        private Label securityLabel;
        private TextBox hostIPTextBox;
        private TextBox portTextBox;
        private TextBox pathTextBox;
        private ComboBox securityComboBox;
        private Button saveButton;
        private Button cancelButton;
        /// <summary>
        /// The owning MainForm supplies the stop, the port check and the restart used on save. The
        /// log and the settings controller are passed in, not made here.
        /// </summary>
        private MainForm mainForm;
        private LogWriter Log;
        private XMLFile_Controller xmlControl;
        private string productName;
        private string className;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.hostIPLabel = new System.Windows.Forms.Label();
            this.portLabel = new System.Windows.Forms.Label();
            this.pathLabel = new System.Windows.Forms.Label();
            this.securityLabel = new System.Windows.Forms.Label();
            this.hostIPTextBox = new System.Windows.Forms.TextBox();
            this.portTextBox = new System.Windows.Forms.TextBox();
            this.pathTextBox = new System.Windows.Forms.TextBox();
            this.securityComboBox = new System.Windows.Forms.ComboBox();
            this.saveButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // hostIPLabel, portLabel, pathLabel, securityLabel
            // 
            this.hostIPLabel.Location = new System.Drawing.Point(12, 15);
            this.hostIPLabel.Name = "hostIPLabel";
            this.hostIPLabel.Size = new System.Drawing.Size(90, 20);
            this.hostIPLabel.Text = "호스트 IP";
            this.portLabel.Location = new System.Drawing.Point(12, 45);
            this.portLabel.Name = "portLabel";
            this.portLabel.Size = new System.Drawing.Size(90, 20);
            this.portLabel.Text = "포트 번호";
            this.pathLabel.Location = new System.Drawing.Point(12, 75);
            this.pathLabel.Name = "pathLabel";
            this.pathLabel.Size = new System.Drawing.Size(90, 20);
            this.pathLabel.Text = "폴더 경로";
            this.securityLabel.Location = new System.Drawing.Point(12, 105);
            this.securityLabel.Name = "securityLabel";
            this.securityLabel.Size = new System.Drawing.Size(90, 20);
            this.securityLabel.Text = "보안";
            // 
            // hostIPTextBox, portTextBox, pathTextBox
            // 
            this.hostIPTextBox.Location = new System.Drawing.Point(110, 12);
            this.hostIPTextBox.Name = "hostIPTextBox";
            this.hostIPTextBox.Size = new System.Drawing.Size(230, 21);
            this.portTextBox.Location = new System.Drawing.Point(110, 42);
            this.portTextBox.Name = "portTextBox";
            this.portTextBox.Size = new System.Drawing.Size(230, 21);
            this.pathTextBox.Location = new System.Drawing.Point(110, 72);
            this.pathTextBox.Name = "pathTextBox";
            this.pathTextBox.Size = new System.Drawing.Size(230, 21);
            // 
            // securityComboBox
            // 
            this.securityComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.securityComboBox.Items.AddRange(new object[] {
            "On",
            "Off"});
            this.securityComboBox.Location = new System.Drawing.Point(110, 102);
            this.securityComboBox.Name = "securityComboBox";
            this.securityComboBox.Size = new System.Drawing.Size(230, 21);
            // 
            // saveButton
            // 
            this.saveButton.Location = new System.Drawing.Point(184, 140);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(75, 25);
            this.saveButton.Text = "저   장";
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(265, 140);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 25);
            this.cancelButton.Text = "취   소";
            // 
            // SettingsForm
            // 
            this.AcceptButton = this.saveButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(352, 177);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.hostIPLabel, this.portLabel, this.pathLabel, this.securityLabel,
            this.hostIPTextBox, this.portTextBox, this.pathTextBox, this.securityComboBox,
            this.saveButton, this.cancelButton});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SYTEBEX FTP Server 설정";
            this.Load += new System.EventHandler(this.SettingsForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }


        #region SYTEBEX FTP Server Settings Form 호출

        public SettingsForm(MainForm mainForm, LogWriter log, XMLFile_Controller xmlControl)
        {
            InitializeComponent();

            this.mainForm = mainForm;
            this.Log = log;
            this.xmlControl = xmlControl;
            productName = Application.ProductName;
            className = this.GetType().Name;
        }

        #endregion


        #region SYTEBEX FTP Server Settings Form (Process Events)

        private void SettingsForm_Load(object sender, EventArgs e)
        {
            hostIPTextBox.Text = xmlControl.loadXmlFile("HostIPAddress");
            portTextBox.Text = xmlControl.loadXmlFile("Port");
            pathTextBox.Text = xmlControl.loadXmlFile("Path");
            // Any stored value other than exactly "On" shows as Off, including the empty string
            // that loadXmlFile returns for a missing file or element.
            securityComboBox.SelectedItem = xmlControl.loadXmlFile("Security").Equals("On") ? "On" : "Off";
        }

        /// <summary>
        /// A wrong value, or a port that another program listens on, keeps the dialog open and
        /// writes nothing. Otherwise the values are written and the service restarts on them.
        /// </summary>
        private void saveButton_Click(object sender, EventArgs e)
        {
            try
            {
                int port;
                // The text is trimmed before parsing, so " 2121 " gives 2121. Text such as "21a"
                // is refused before the service is touched.
                if (!int.TryParse(portTextBox.Text.Trim(), out port))
                {
                    MessageBox.Show("'포트 번호'는 숫자로 입력해 주십시오.", productName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                if (pathTextBox.Text.Trim().Equals(string.Empty))
                {
                    MessageBox.Show("'폴더 경로'를 설정해주십시오.", productName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // From this point a refusal returns with the service already stopped. It stays
                // down until it is started again from the menu or saved here.
                mainForm.FTPServer_Stop(mainForm.IsFTPSrv_Started());
                if (!MainForm.tcpPortCheck(port))
                {
                    MessageBox.Show(string.Format("이미 {0}번 포트가 사용되고 있습니다. 포트 번호를 변경해 주십시오.", port), productName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                xmlControl.modifyXmlFile("HostIPAddress", hostIPTextBox.Text.Trim());
                xmlControl.modifyXmlFile("Port", port.ToString());
                xmlControl.modifyXmlFile("Path", pathTextBox.Text.Trim());
                // Load always sets SelectedItem to one of the two items, so this reads "On" or
                // "Off".
                xmlControl.modifyXmlFile("Security", securityComboBox.SelectedItem.ToString());

                // The restart reads the values just written. Close runs only if the restart
                // returns without throwing; otherwise the catch keeps the dialog open.
                mainForm.FTPServer_ReStart();
                Close();
            }
            catch (Exception ex)
            {
                Log.Log(string.Format("[{0}] {1}.{2}() - Exception : {3}", productName, className, MethodInfo.GetCurrentMethod().Name, ex.Message));
                MessageBox.Show(ex.Message, productName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion
    }
}
