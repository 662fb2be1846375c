using System;
using System.Drawing;
using System.Windows.Forms;
using TReX;

namespace trex.src
{
    /// <summary>
    /// A volume slider whose value is kept in the user setting VariableName.
    /// </summary>
    public class Slider : TrackBar
    {
        public string VariableName { get; set; }
    }

    /// <summary>
    /// A channel strip: which track it plays (Number, 0 = none), its left and right volume, mute,
    /// and the level meter of its input. MixerInput is the mixer input it feeds while playing.
    /// </summary>
    public class Channel : UserControl
    {
        private IError m_iError;
        private Label lblName = new Label();
        private ComboBox cboTrack = new ComboBox();
        private Slider sldLeft = new Slider();
        private Slider sldRight = new Slider();
        private CheckBox chkMute = new CheckBox();
        private ProgressBar prgLevel = new ProgressBar();

        public event EventHandler OnChannelVolumeChanged;

        public int MixerInput { get; set; }

        /// <summary>The chosen track: its position in the track names, 0 for none.</summary>
        public int Number
        {
            get { return cboTrack.SelectedIndex < 0 ? 0 : cboTrack.SelectedIndex; }
            set { cboTrack.SelectedIndex = (value < cboTrack.Items.Count) ? value : -1; }
        }

        /// <summary>The volumes (0 - 100) are 0 while the channel is muted.</summary>
        public int VolumeLeft { get { return chkMute.Checked ? 0 : sldLeft.Value; } }
        public int VolumeRight { get { return chkMute.Checked ? 0 : sldRight.Value; } }

        public bool Muted
        {
            get { return chkMute.Checked; }
            set { chkMute.Checked = value; }
        }

        public bool AllowSelection
        {
            get { return cboTrack.Enabled; }
            set { cboTrack.Enabled = value; }
        }

        /// <summary>The level of the input (0 - 100); set from the audio thread too.</summary>
        public int Level
        {
            set
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new EventHandler(delegate { Level = value; }));
                    return;
                }
                prgLevel.Value = Math.Max(0, Math.Min(100, value));
            }
        }

        public Channel(IError iError)
        {
            m_iError = iError;
            Height = 52;
            lblName.SetBounds(0, 4, 30, 20);
            cboTrack.SetBounds(32, 2, 150, 21);
            cboTrack.DropDownStyle = ComboBoxStyle.DropDownList;
            chkMute.SetBounds(190, 2, 60, 21);
            chkMute.Text = "Mute";
            sldLeft.SetBounds(32, 26, 100, 24);
            sldRight.SetBounds(136, 26, 100, 24);
            foreach (Slider slider in new Slider[] { sldLeft, sldRight })
            {
                slider.Minimum = 0;
                slider.Maximum = 100;
                slider.Value = 100;
                slider.TickStyle = TickStyle.None;
                slider.ValueChanged += new EventHandler(VolumeChanged);
            }
            chkMute.CheckedChanged += new EventHandler(VolumeChanged);
            prgLevel.SetBounds(240, 30, 100, 12);
            prgLevel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            Controls.AddRange(new Control[] { lblName, cboTrack, chkMute, sldLeft, sldRight, prgLevel });
        }

        /// <summary>
        /// The track names (entry 0 is "none"), the chosen track and the mixer input.
        /// </summary>
        public void Initialize(string[] names, int number, int mixerInput)
        {
            try
            {
                cboTrack.Items.Clear();
                if (names != null)
                {
                    cboTrack.Items.AddRange(names);
                }
                Number = number;
                MixerInput = mixerInput;
                lblName.Text = mixerInput.ToString();
                sldLeft.VariableName = "channelVolumeLeft" + mixerInput;
                sldRight.VariableName = "channelVolumeRight" + mixerInput;
            }
            catch (Exception exc)
            {
                m_iError.Error(exc);
            }
        }

        private void VolumeChanged(object sender, EventArgs e)
        {
            if (OnChannelVolumeChanged != null)
            {
                OnChannelVolumeChanged(this, EventArgs.Empty);
            }
        }
    }
}
