/*
 * A fixed-size, centred dialog that shows the tray menu's help text in one label. Its single
 * button returns DialogResult.OK and is also the Enter key, so either one closes it.
 */
using System.Windows.Forms;


namespace FTP_Server_App
{
    /// <summary>
    /// Says what each tray menu item does.
    /// </summary>
    public class HelpForm : Form
    {
        private Label helpLabel;
        private Button okButton;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.helpLabel = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // helpLabel
            // 
            this.helpLabel.Location = new System.Drawing.Point(12, 12);
            this.helpLabel.Name = "helpLabel";
            this.helpLabel.Size = new System.Drawing.Size(440, 110);
            this.helpLabel.Text = "FTP Server > Start : FTP 서비스를 시작합니다.\r\n" +
                "FTP Server > Stop : FTP 서비스를 중지합니다.\r\n" +
                "설   정 : 호스트 IP, 포트 번호, 폴더 경로, 보안을 변경하고 서비스를 재시작합니다.\r\n" +
                "도움말 : 이 도움말을 보여 줍니다.\r\n" +
                "나가기 : 트레이 프로그램을 끝냅니다. 서비스는 계속 실행됩니다.";
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(377, 130);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 25);
            this.okButton.Text = "확   인";
            // 
            // HelpForm
            // 
            this.AcceptButton = this.okButton;
            this.ClientSize = new System.Drawing.Size(464, 167);
            this.Controls.Add(this.helpLabel);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "HelpForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SYTEBEX FTP Server 도움말";
            this.ResumeLayout(false);

        }


        #region SYTEBEX FTP Server Help Form 호출

        public HelpForm()
        {
            InitializeComponent();
        }

        #endregion
    }
}
