using System;
using System.Windows.Forms;

namespace TReX
{
    /// <summary>
    /// The licence of a TReX application. No licence file is ever accepted here, so the application
    /// runs as its demo: transcription stops at DemoMaximum and the markers (MetaData) stay off.
    /// </summary>
    public class LicenseApplication
    {
        private string m_application;

        /// <summary>True while the application runs without a licence.</summary>
        public bool DemoTranscription { get { return true; } }

        /// <summary>How far a demo plays or splits a recording.</summary>
        public TimeSpan DemoMaximum { get { return TimeSpan.FromMinutes(5); } }

        /// <summary>The markers and their menu need a licence.</summary>
        public bool MetaData { get { return false; } }

        public string LicenseInfoTranscription
        {
            get
            {
                return "T-ReX " + m_application + " runs in demo mode: no licence was found.\r\n\r\n" +
                    "Playback and splitting stop after " + DemoMaximum.TotalMinutes + " minutes of a recording, and markers are not available.";
            }
        }

        public LicenseApplication(string application)
        {
            m_application = application;
        }

        /// <summary>
        /// Lets the user pick a licence file and tries it.
        /// </summary>
        public bool BrowseForLicenseFile(bool b_notify)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Title = "Browse for licence file ...";
                dlg.Filter = "Licence files (*.lic)|*.lic|All files (*.*)|*.*";
                if (DialogResult.OK != dlg.ShowDialog())
                {
                    return false;
                }
                return UseLicenseFile(dlg.FileName, b_notify);
            }
        }

        /// <summary>
        /// No licence file is valid for this build: the file is refused (false) and the demo stays.
        /// </summary>
        public bool UseLicenseFile(string fileName, bool b_notify)
        {
            if (b_notify)
            {
                MessageBox.Show("The file '" + fileName + "' is not a valid licence for T-ReX " + m_application + ".", "Licence", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return false;
        }
    }
}
