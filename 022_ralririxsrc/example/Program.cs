/*
 * Builds a window with a Matrix, a FileControl, two GlowControls and a log box, and logs the
 * controls' events as text lines. The Matrix is handed this form as its IMatrix before its config
 * is read, and it is started only when ReadConfig returns true. The FileControl's events only set
 * its own state and file name, so clicking through them shows each state. Main takes the config
 * path from the first argument, or uses ralririx-matrix.xml when there is none.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ralririx.src;

namespace RalririxExample
{
    /// <summary>
    /// Example of the 022 controls: a routing matrix read from ralririx-matrix.xml, a file control
    /// and two glow buttons. The form is the matrix's IMatrix: errors are shown in a message box.
    /// </summary>
    public class FrmExample : Form, IMatrix
    {
        private Matrix m_matrix = new Matrix();
        private FileControl m_fileControl = new FileControl();
        private TextBox m_log = new TextBox();

        public FrmExample(string configFile)
        {
            Text = "ralririx controls";
            ClientSize = new Size(760, 420);

            m_matrix.SetBounds(10, 10, 420, 260);
            m_matrix.Initialize(this);
            // Both link events arrive typed as EventArgs and are cast to OnLinkEventArgs to reach
            // the link, so another args type would throw here.
            m_matrix.OnLinkAdded += delegate(object s, EventArgs e) { Log("link added", ((OnLinkEventArgs)e).Link); };
            m_matrix.OnLinkRemoved += delegate(object s, EventArgs e) { Log("link removed", ((OnLinkEventArgs)e).Link); };
            if (m_matrix.ReadConfig(configFile))
            {
                m_matrix.Start();
            }

            // the file control's events set its state and file name
            m_fileControl.Location = new Point(440, 10);
            m_fileControl.Title = "Example file";
            m_fileControl.OnNew += delegate { m_fileControl.FileName = "new.txt"; m_fileControl.State = FileControlState.Active; Log("file new"); };
            m_fileControl.OnOpen += delegate { m_fileControl.FileName = configFile; m_fileControl.State = FileControlState.Open; Log("file open"); };
            m_fileControl.OnEdit += delegate { m_fileControl.State = FileControlState.Active; Log("file edit"); };
            m_fileControl.OnClose += delegate { m_fileControl.State = FileControlState.Closed; Log("file close"); };

            // a push glow button and a check glow button
            for (int i = 0; i < 2; i++)
            {
                GlowControl glow = new GlowControl();
                glow.SetBounds(440 + i * 110, 200, 100, 40);
                // Alpha 0 keeps the DeepSkyBlue hue but makes the back colour fully transparent.
                glow.BackColor = Color.FromArgb(0, Color.DeepSkyBlue);
                glow.CheckBox = i == 1;
                // The label fills the button and has a transparent back colour, so the button
                // shows behind its text.
                glow.Controls.Add(new Label { Text = i == 1 ? "Glow (check)" : "Glow", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, BackColor = Color.Transparent, Enabled = false });
                Controls.Add(glow);
            }

            m_log.Multiline = true;
            m_log.ScrollBars = ScrollBars.Vertical;
            m_log.SetBounds(10, 280, 740, 130);

            // The two glow buttons were already added inside the loop; this adds the other three
            // controls.
            Controls.AddRange(new Control[] { m_matrix, m_fileControl, m_log });
        }

        private void Log(string text, Link link = null)
        {
            // With a link the line reads "text: input -> output", using the names of the link's
            // input and output; without one it is just the text.
            m_log.AppendText(text + (link != null ? ": " + link.Input.Name + " -> " + link.Output.Name : "") + Environment.NewLine);
        }

        public void Error(Exception exc)
        {
            MessageBox.Show(exc.Message, "Matrix error");
        }

        /// <summary>
        /// Shows err and info on two lines of one message box.
        /// </summary>
        public void Error(string err, string info)
        {
            MessageBox.Show(err + Environment.NewLine + info, "Matrix error");
        }

        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new FrmExample(args.Length > 0 ? args[0] : "ralririx-matrix.xml"));
        }
    }
}
