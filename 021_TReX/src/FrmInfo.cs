/*
 * Builds the about dialog in code. Its label shows the application name, the assembly version and
 * the license text from LicenseApplication, and OK closes the dialog. The form can also be shown
 * without a modal loop while the program starts; Dissapear closes it only in that case, so an
 * about box the user opened as a modal dialog stays until OK.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace TReX
{
    /// <summary>
    /// The about window, also shown while TReX starts (Dissapear closes it).
    /// </summary>
    public class FrmInfo : Form
    {
        public FrmInfo(Form owner, string application)
        {
            Text = "About T-ReX " + application;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(360, 160);
            // Without an owner the background is black.
            BackColor = owner != null ? owner.BackColor : Color.Black;
            ForeColor = Color.White;
            Label lblInfo = new Label();
            lblInfo.SetBounds(15, 15, 330, 100);
            lblInfo.Text = "T-ReX " + application + "\r\nVersion " + Assembly.GetExecutingAssembly().GetName().Version + "\r\n\r\n" +
                new LicenseApplication(application).LicenseInfoTranscription;
            Button btnOK = new Button();
            btnOK.SetBounds(270, 122, 75, 28);
            btnOK.Text = "OK";
            btnOK.DialogResult = DialogResult.OK;
            btnOK.BackColor = Color.Gray;
            AcceptButton = btnOK;
            Controls.Add(lblInfo);
            Controls.Add(btnOK);
        }

        public void Dissapear()
        {
            if (Visible && !Modal)
            {
                Close();
            }
        }
    }
}
