using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using FlexPlugIn;
using ralririx.src;
using trex;

namespace TReX
{
    /// <summary>
    /// The TReX engine of an application window: its settings (a FlexGUI read from trex.xml beside
    /// the program, with the user's values in trex-userconfig.xml), the marker timeline it creates in
    /// the window's panel, the audio matrix and device list, the licence, the dialogs that report
    /// errors and ask questions, and the colouring of the windows.
    /// </summary>
    public class TReX : ITimeLine
    {
        public const string SETTINGS_FILE = "trex.xml";
        public const string DEVICES_FILE = "trex_devices.xml";

        public static event EventHandler SoftwareLicenseInUseEvent;

        public TimeLine m_timeLine;
        public FlexGUI.FlexGUI m_flexGUI;
        public FlexPlugInAudioMatrix m_audioMatrix;
        public IODeviceList m_deviceList;
        public MarkerFilterList m_markerFilterList;
        public CentralSettings m_centralSettings;
        public FrmInfo m_frmInfo;
        public string m_workingDir;
        public Color m_backcolorForms = Color.FromArgb(30, 30, 30);
        public Color m_backcolorPanels = Color.FromArgb(30, 30, 30);
        public Color m_backcolorControls = Color.FromArgb(20, 20, 20);
        public Color m_forecolor = Color.White;
        public int m_channels;
        public int m_inputs;
        public int m_markerSubstractTime;
        public bool m_b_closing;

        private string m_application;
        private Form m_form;
        private ITReX m_iTReX;
        private IFlexPlugIn m_iFlexPlugIn;
        private Button m_button;
        private MenuStrip m_menu;
        private Label m_header;
        private LicenseApplication m_licenseApplication;

        /// <summary>False while closing: errors are then only logged.</summary>
        public bool NotifyErrors { get; set; }

        public LicenseApplication LicenseApplication { get { return m_licenseApplication; } }

        /// <summary>
        /// The timeline is created here in timeLinePanel, for the window (iTimeLine) to set up; the
        /// button, menu and header give the look of the dialogs and are coloured with the window.
        /// </summary>
        public TReX(string application, Form form, ITReX iTReX, IFlexPlugIn iFlexPlugIn, ITimeLine iTimeLine,
            Button button, MenuStrip menu, Label header, Panel timeLinePanel)
        {
            m_application = application;
            m_form = form;
            m_iTReX = iTReX;
            m_iFlexPlugIn = iFlexPlugIn;
            m_button = button;
            m_menu = menu;
            m_header = header;
            NotifyErrors = true;
            m_workingDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            m_licenseApplication = new LicenseApplication(application);
            m_markerFilterList = new MarkerFilterList(this);

            m_timeLine = new TimeLine();
            m_timeLine.Dock = DockStyle.Fill;
            timeLinePanel.Controls.Add(m_timeLine);
            m_timeLine.Initialize(iTimeLine);

            m_frmInfo = new FrmInfo(form, application);
        }

        /// <summary>
        /// Reads the settings, applies them, lists the audio devices and checks the licence; false
        /// when the settings can't be read.
        /// </summary>
        public bool Initialize(Form form)
        {
            try
            {
                m_frmInfo.Show();
                m_frmInfo.Update();

                XPathNodeIterator iter = new XPathDocument(Path.Combine(m_workingDir, SETTINGS_FILE)).CreateNavigator().Select("flexgui");
                if (!iter.MoveNext())
                {
                    ApplicationError("Invalid settings", "The settings file '" + SETTINGS_FILE + "' has no <flexgui> element.");
                    return false;
                }
                m_flexGUI = new FlexGUI.FlexGUI(iter, null);
                XPathNodeIterator global = iter.Current.Select("global");
                while (global.MoveNext())
                {
                    m_flexGUI.ReadGlobalSection(global);
                }
                m_flexGUI.OverrideVariables(null);

                m_markerSubstractTime = m_flexGUI.GetVariableIntValue("markerSubstractTimestampSeconds");
                UpdateTimelineAppearance();

                // the audio devices of this machine, as the engine lists them
                FlexPlugInAudioMatrix audioMatrix = new FlexPlugInAudioMatrix(m_iFlexPlugIn, null);
                string devices = Path.Combine(Path.GetTempPath(), DEVICES_FILE);
                if (audioMatrix.IODevicesSerializeToFile(devices))
                {
                    m_deviceList = audioMatrix.IODevicesDeSerializeFromFile(devices);
                }
                audioMatrix.Dispose();

                // without a licence the application runs as its demo and offers to browse for one
                if (m_licenseApplication.DemoTranscription && SoftwareLicenseInUseEvent != null)
                {
                    SoftwareLicenseInUseEvent(this, EventArgs.Empty);
                }
                return true;
            }
            catch (Exception exc)
            {
                ExceptionError(exc);
            }
            return false;
        }

        public void Dispose()
        {
            if (m_timeLine != null)
            {
                m_timeLine.Stop();
            }
            if (m_frmInfo != null)
            {
                m_frmInfo.Dispose();
            }
        }

        #region Errors and questions

        void ITimeLine.Error(Exception exc) { ExceptionError(exc); }
        void ITimeLine.Error(string err, string info) { ApplicationError(err, info); }

        public void ExceptionError(Exception exc)
        {
            Console.Error.WriteLine(exc.ToString());
            if (NotifyErrors)
            {
                Ask("Exception error", exc.Message + "\r\n\r\n" + exc.StackTrace, 600, 400, null, null, DialogResult.OK);
            }
        }

        public void ApplicationError(string err, string info)
        {
            Console.Error.WriteLine(err + ": " + info);
            if (NotifyErrors)
            {
                Ask(err, info, 400, 250, null, null, DialogResult.OK);
            }
        }

        public void Notify(string caption, string text, int width, int height)
        {
            Ask(caption, text, width, height, null, null, DialogResult.OK);
        }

        public DialogResult AskYesNo(string caption, string text, int width, int height)
        {
            return Ask(caption, text, width, height, null, null, DialogResult.Yes, DialogResult.No);
        }

        public DialogResult AskYesNoCancel(string caption, string text, int width, int height)
        {
            return Ask(caption, text, width, height, null, null, DialogResult.Yes, DialogResult.No, DialogResult.Cancel);
        }

        /// <summary>
        /// Asks for a text: question above the input, info below the caption; the answer is hidden
        /// when b_password, multi-line when b_multiline, and chosen from choices when they are given.
        /// </summary>
        public DialogResult Ask4Input(string caption, string question, string info, bool b_password, string defaultValue,
            out string result, int width, int height, bool b_multiline, string[] choices)
        {
            Control input;
            if (choices != null)
            {
                ComboBox cbo = new ComboBox();
                cbo.Items.AddRange(choices);
                input = cbo;
            }
            else
            {
                TextBox txt = new TextBox();
                txt.UseSystemPasswordChar = b_password;
                txt.Multiline = b_multiline;
                input = txt;
            }
            input.Text = defaultValue;
            DialogResult res = Ask(caption, info, width, height, question, input, DialogResult.OK, DialogResult.Cancel);
            result = input.Text;
            return res;
        }

        /// <summary>
        /// True when the password of the setting is empty or given correctly.
        /// </summary>
        public bool Prompt4Password(string variableName, int width, int height)
        {
            string password = m_flexGUI.GetVariableStringValue(variableName);
            if (string.IsNullOrEmpty(password))
            {
                return true;
            }
            string answer;
            if (DialogResult.OK != Ask4Input("Password", "Password", "Give the password to change the settings.", true, "", out answer, width, height, false, null))
            {
                return false;
            }
            if (answer != password)
            {
                ApplicationError("Wrong password", "The password is not correct.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// A dialog in the colours of the application: text, an optional input with its label and
        /// one button per answer (the first is the default one, the last the cancel one).
        /// </summary>
        private DialogResult Ask(string caption, string text, int width, int height, string label, Control input, params DialogResult[] answers)
        {
            // errors and notices of the audio thread are shown on the window's thread
            if (m_form.InvokeRequired)
            {
                return (DialogResult)m_form.Invoke(new Func<DialogResult>(delegate { return Ask(caption, text, width, height, label, input, answers); }));
            }
            using (Form dlg = new Form())
            {
                dlg.Text = caption;
                dlg.ClientSize = new Size(width, height);
                dlg.StartPosition = FormStartPosition.CenterScreen;
                dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
                dlg.MinimizeBox = false;
                dlg.MaximizeBox = false;
                dlg.ShowInTaskbar = false;
                int bottom = height - 45;
                if (input != null)
                {
                    Label lbl = new Label();
                    lbl.Text = label;
                    lbl.SetBounds(10, bottom - 30, 150, 23);
                    input.SetBounds(160, bottom - 30, width - 170, 23);
                    dlg.Controls.Add(lbl);
                    dlg.Controls.Add(input);
                    bottom -= 35;
                }
                TextBox txt = new TextBox();
                txt.Multiline = true;
                txt.ReadOnly = true;
                txt.ScrollBars = ScrollBars.Vertical;
                txt.BorderStyle = BorderStyle.None;
                txt.Text = text;
                txt.SetBounds(10, 10, width - 20, bottom - 15);
                txt.TabStop = false;
                dlg.Controls.Add(txt);
                int x = width - 10;
                for (int i = answers.Length - 1; i >= 0; i--)
                {
                    Button btn = new Button();
                    btn.Text = answers[i].ToString();
                    btn.DialogResult = answers[i];
                    btn.SetBounds(x - 85, height - 40, 85, 30);
                    x -= 95;
                    CopyButtonLook(btn);
                    dlg.Controls.Add(btn);
                    if (i == 0)
                    {
                        dlg.AcceptButton = btn;
                    }
                    if (i == answers.Length - 1)
                    {
                        dlg.CancelButton = btn;
                    }
                }
                SetGUIColors(dlg);
                txt.BackColor = dlg.BackColor;
                txt.ForeColor = m_forecolor;
                DialogResult res = dlg.ShowDialog();
                // closing the dialog by its frame is the cancel answer
                return (res == DialogResult.Cancel) ? answers[answers.Length - 1] : res;
            }
        }

        private void CopyButtonLook(Button btn)
        {
            if (m_button != null)
            {
                btn.FlatStyle = m_button.FlatStyle;
                btn.BackgroundImage = m_button.BackgroundImage;
                btn.BackgroundImageLayout = m_button.BackgroundImageLayout;
                btn.ForeColor = m_button.ForeColor;
            }
        }

        #endregion

        #region Colours and layout

        /// <summary>
        /// Reads the colours of the settings and colours the window with them.
        /// </summary>
        public void UpdateGUI(Form form)
        {
            try
            {
                m_backcolorForms = Color.FromArgb(m_flexGUI.GetVariableHexValue("colorBackForms"));
                m_backcolorPanels = Color.FromArgb(m_flexGUI.GetVariableHexValue("colorBackPanels"));
                m_backcolorControls = Color.FromArgb(m_flexGUI.GetVariableHexValue("colorBackControls"));
                m_forecolor = Color.FromArgb(m_flexGUI.GetVariableHexValue("colorFore"));
                SetGUIColors(form);
            }
            catch (Exception exc)
            {
                ExceptionError(exc);
            }
        }

        /// <summary>
        /// The form gets the forms colour; a control tagged ColorForms, ColorPanels or ColorControls
        /// gets that background colour and the text colour; the menu and headers the panel colour.
        /// </summary>
        public void SetGUIColors(Form form)
        {
            form.BackColor = m_backcolorForms;
            form.ForeColor = m_forecolor;
            SetGUIColors(form.Controls);
        }

        private void SetGUIColors(Control.ControlCollection controls)
        {
            foreach (Control control in controls)
            {
                Color? back = null;
                switch (control.Tag as string)
                {
                    case "ColorForms": back = m_backcolorForms; break;
                    case "ColorPanels": back = m_backcolorPanels; break;
                    case "ColorControls": back = m_backcolorControls; break;
                }
                if (control == m_menu || control == m_header)
                {
                    back = m_backcolorPanels;
                }
                if (back.HasValue)
                {
                    control.BackColor = back.Value;
                    control.ForeColor = m_forecolor;
                }
                SetGUIColors(control.Controls);
            }
        }

        /// <summary>
        /// Sets the orientation of the splitter ("horizontal" or "vertical"; null turns it) and puts
        /// the splitter at distance percent of its size.
        /// </summary>
        public void SwapSplitter(SplitContainer splitContainer, string orientation, string distance)
        {
            try
            {
                if (orientation == null)
                {
                    splitContainer.Orientation = splitContainer.Orientation == Orientation.Horizontal ? Orientation.Vertical : Orientation.Horizontal;
                }
                else
                {
                    splitContainer.Orientation = "horizontal" == orientation ? Orientation.Horizontal : Orientation.Vertical;
                }
                int percent;
                if (int.TryParse(distance, out percent) && percent > 0 && percent < 100)
                {
                    int size = splitContainer.Orientation == Orientation.Horizontal ? splitContainer.Height : splitContainer.Width;
                    splitContainer.SplitterDistance = size * percent / 100;
                }
            }
            catch (Exception exc)
            {
                ExceptionError(exc);
            }
        }

        /// <summary>
        /// The marker timeline as the settings of the category "markers" set it.
        /// </summary>
        public void UpdateTimelineAppearance()
        {
            m_timeLine.ShowMarkerInfo = m_flexGUI.GetVariableBoolValue("markerShowInfo");
            m_timeLine.ShowMarkerType = m_flexGUI.GetVariableBoolValue("markerShowType");
            m_timeLine.ViewMode = (VIEW_MODE)ParseEnum(typeof(VIEW_MODE), m_flexGUI.GetVariableStringValue("markerViewMode"), true, VIEW_MODE.HORIZONTAL);
        }

        #endregion

        #region Time and markers

        /// <summary>Milliseconds as h:mm:ss.</summary>
        public string GetTimeSpanString(int milliseconds)
        {
            return TimeLine.FormatSpanString(TimeSpan.FromMilliseconds(milliseconds));
        }

        /// <summary>The enum value named by value, or def when it names none.</summary>
        public object ParseEnum(Type type, string value, bool ignoreCase, object def)
        {
            try
            {
                if (!string.IsNullOrEmpty(value))
                {
                    return Enum.Parse(type, value, ignoreCase);
                }
            }
            catch (ArgumentException)
            {
            }
            return def;
        }

        /// <summary>Now, less the given seconds.</summary>
        public DateTime GetTime(int substractSeconds)
        {
            return DateTime.Now.AddSeconds(-substractSeconds);
        }

        /// <summary>The playing offset less the given seconds, not below 0.</summary>
        public TimeSpan GetTimeOffset(int substractSeconds)
        {
            TimeSpan offset = m_iTReX.GetTimeOffset() - TimeSpan.FromSeconds(substractSeconds);
            return offset < TimeSpan.Zero ? TimeSpan.Zero : offset;
        }

        /// <summary>A marker of type "User" on the timeline's marker list (the recording's); none without the licence's markers.</summary>
        public Marker AddUserMarker(DateTime time, TimeSpan offset)
        {
            if (m_timeLine.MarkerList == null || !m_licenseApplication.MetaData)
            {
                return null;
            }
            Marker marker = m_timeLine.MarkerList.Add("User", null, "User", "", time, offset, false);
            m_timeLine.MarkerList.SortByTimeOffset();
            return marker;
        }

        /// <summary>Asks how many seconds a new marker is moved back, and keeps it in the settings.</summary>
        public void SetSubstractTimestampSeconds()
        {
            string result;
            int seconds;
            if (DialogResult.OK == Ask4Input("Substract timestamp", "Seconds", "A marker added while playing is set this many seconds back.",
                false, m_markerSubstractTime.ToString(), out result, 400, 200, false, null))
            {
                if (!int.TryParse(result, out seconds) || seconds < 0)
                {
                    ApplicationError("Invalid number of seconds", "The number of seconds has to be a whole number, 0 or more.");
                    return;
                }
                m_markerSubstractTime = seconds;
                m_flexGUI.SetVariable("markerSubstractTimestampSeconds", seconds.ToString(), false, true);
                m_flexGUI.FlexVariableList.ApplyVariableValues2ConfigValues();
                m_flexGUI.UserConfigSave();
            }
        }

        /// <summary>
        /// Writes the session as text (each recording with its tracks and markers) to a file the
        /// user chooses.
        /// </summary>
        public bool ExportSession(Session session)
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Title = "Export session ...";
                dlg.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
                dlg.DefaultExt = ".txt";
                if (DialogResult.OK != dlg.ShowDialog())
                {
                    return false;
                }
                return ExportSession(session, dlg.FileName);
            }
        }

        public bool ExportSession(Session session, string fileName)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(fileName))
                {
                    int i = 1;
                    foreach (Recording recording in session.RecordingList)
                    {
                        sw.Write("Recording " + (i++) + "\r\n" + recording.Serialize(true, true));
                    }
                }
                return true;
            }
            catch (Exception exc)
            {
                ExceptionError(exc);
            }
            return false;
        }

        #endregion
    }
}
