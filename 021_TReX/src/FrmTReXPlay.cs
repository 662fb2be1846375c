/*
 * Runs the transcription player window: it opens a session, plays the chosen recording's tracks
 * through an audio matrix plug-in, and keeps the offset bar, the time labels and the marker
 * timeline in step with the playback position. Menu items, buttons, shortcut keys and a USB foot
 * pedal all lead to SetState, a small state machine over IDLE, READY, PLAY, PAUSE and SPLIT that
 * builds or tears down the audio graph and then restyles the controls through SetButtonState. The
 * audio matrix reports back through FlexPlugInEvent with levels, end-of-stream flags and offsets,
 * and these drive the channel meters, the position display and the automatic stop. Splitting
 * builds a second matrix that writes one file per track and renames the outputs as playback enters
 * each split selection. The shared TReX object holds the configuration, the timeline, the current
 * matrix and error reporting, so ResetForm must create it before any other step uses it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

using FlexPlugIn;
using FlexInterop;
using ralririx.src;
using trex;
using trex.src;
using UsbLibrary;

using NLog;

namespace TReX
{
    public partial class FrmTReXPlay : Form, IFlexPlugIn, ITReX, IError, ITimeLine, trex.src.IOffsetControl
    {
        // Logging
        private static Logger logger = LogManager.GetCurrentClassLogger();

        #region Members

        /// <summary>
        /// True only while SessionUse fills the recording combo box, so the SelectedIndexChanged
        /// handler does not load the recording a second time while the list is rebuilt.
        /// </summary>
        private bool m_b_initializeSession;
        /// <summary>
        /// Set once the playback matrix has been created, configured and started, and cleared at
        /// the start of AudioMatrixStop; seeks, fast-forward and speed changes reach the matrix
        /// only while it is true.
        /// </summary>
        private bool m_b_audioMatrixIsReady;
        private TReX m_trex;
        /// <summary>
        /// Number of media tracks in the current recording, taken from the play configuration's
        /// media list; channel rows at positions beyond this count are hidden.
        /// </summary>
        private int m_channels;
        /// <summary>
        /// Configured upper bound on channel rows that may be used, read from
        /// "playbackMaximumChannels"; every loop over channels stops at this bound.
        /// </summary>
        private int m_maxChannels;

        /// <summary>
        /// Number of Channel controls created once in the constructor; the channel list never grows
        /// past this.
        /// </summary>
        private const int MAX_CHANNELS = 10;

        /// <summary>
        /// One end-of-stream flag per matrix input, indexed from 0; the ChannelsAreFinished getter
        /// reports true only when every entry in the array is true.
        /// </summary>
        private bool[] m_b_channelsAreFinished;
        /// <summary>
        /// Holds what is being played: the session, the selected recording, its media list and its
        /// channel names.
        /// </summary>
        private PlayConfig m_playConfig;
        /// <summary>
        /// Current player state; only SetState moves it between states, except when a session given
        /// on the command line is opened in the Shown handler.
        /// </summary>
        private PLAYER_STATE m_state;        
        /// <summary>
        /// Command-line arguments; the first one, if it names an existing file, is opened as a
        /// session when the form is first shown.
        /// </summary>
        private String[] m_args;
        /// <summary>
        /// Current playback position in milliseconds, kept by SetOffset(int); seek helpers divide
        /// it by 1000 to work in whole seconds.
        /// </summary>
        private int m_playOffset;
        /// <summary>
        /// The designer title, kept so the session file name and the change marker can be appended
        /// to it and removed again.
        /// </summary>
        private String m_caption;

        /// <summary>
        /// How the next change to READY should obtain a session; SessionOpenAndUse switches on it.
        /// </summary>
        public enum OPEN_MODE
        {
            SESSION_FROM_FILE,
            SESSION_FROM_OVERVIEW,
            AUDIO_FILE
        }

        private enum XmlStatus
        {
            NEWFILE,
            IDLE
        }

        /// <summary>
        /// Set by the menu handlers just before they ask for READY.
        /// </summary>
        private OPEN_MODE m_openMode;

        /// <summary>
        /// Global keyboard hook that runs the playback shortcut delegates; it must exist before
        /// ResetForm calls InitializeShortcutKeys.
        /// </summary>
        private FlexPlugInKeyboardHook m_keyBoardHook;

        /// <summary>
        /// USB HID foot pedal port; null until InitializePedal creates it, and WndProc passes
        /// window messages to it only when it is set.
        /// </summary>
        private UsbHidPort m_pedal;
        /// <summary>
        /// Action for each of the ten pedal bits, read from "playbackPedalControl1" to
        /// "playbackPedalControl10".
        /// </summary>
        private PLAYER_ACTION[] m_pedalKeyList;
        /// <summary>
        /// Last known pressed state of each pedal bit, so an action fires only when a bit changes.
        /// </summary>
        private bool[] m_pedalDown;

        /// <summary>
        /// The MAX_CHANNELS channel rows; a row's Number is the 1-based media index it plays, and 0
        /// means the row is not in use.
        /// </summary>
        private Channel[] m_channelList;
        /// <summary>
        /// Seconds to step back when playback resumes, read from "playbackRewindOnResume"; zero or
        /// less turns the step off.
        /// </summary>
        private int m_rewindOnResume;

        /// <summary>
        /// Separate matrix used only while splitting; it writes each track to a file instead of
        /// playing it.
        /// </summary>
        private FlexPlugInAudioMatrix m_audioMatrixSplit;

        #endregion Members

        #region Methods

        /// <summary>
        /// Reads or writes every end-of-stream flag at once; setting it to false before playback
        /// means playback is not treated as finished until each active input reports its end.
        /// </summary>
        public bool ChannelsAreFinished
        {
            get
            {
                // Any single unfinished entry makes the whole set unfinished, so unused entries
                // must be set to true before playback starts, which AudioMatrixInitialize does.
                for (int i = 0; i < m_b_channelsAreFinished.Length; i++)
                {
                    if (!m_b_channelsAreFinished[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            set
            {
                // Setting applies the same value to all entries, including those beyond the active
                // channels.
                for (int i = 0; i < m_b_channelsAreFinished.Length; i++)
                {
                    m_b_channelsAreFinished[i] = value;
                }
            }
        }

        /// <summary>
        /// Builds the window and its fixed set of channel rows, then runs ResetForm to create the
        /// TReX core and load settings; the order matters because ResetForm uses the keyboard hook,
        /// the pedal field and the play configuration set up here.
        /// </summary>
        public FrmTReXPlay(String[] args)
        {
            InitializeComponent();

            // Listen out for the event
            TReX.SoftwareLicenseInUseEvent += new EventHandler(TReX_SoftwareLicenseInUseEvent);

            logger.Trace("Instantiating FrmTReXPlay");

            // Initialize arrays
            m_b_channelsAreFinished = new bool[100];
            // All rows are created once and reused for every recording; InitializeChannels only
            // renumbers them.
            m_channelList = new Channel[MAX_CHANNELS];
            for(int i = 0; i < MAX_CHANNELS; i++)
            {
                m_channelList[i] = new Channel(this);
                m_channelList[i].OnChannelVolumeChanged += new EventHandler(OnChannelVolumeChanged);
                m_channelList[i].Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                // A null name list and number 0 leave the row unassigned until a recording is
                // loaded.
                m_channelList[i].Initialize(null, 0, 0);
                // Every row except the first starts muted.
                if (i > 0)
                {
                    m_channelList[i].Muted = true;
                }                
                pnlChannels.Controls.Add(m_channelList[i]);
            }
            // With m_channels still 0, this hides every row until a recording is loaded.
            ArrangeChannels(false);

            // Set up the offset
            this.ofcOffset.SetInterface(this);

            // No matrix exists yet, so seeks and speed changes must not touch it.
            m_b_audioMatrixIsReady = false;
            m_playConfig = new PlayConfig(this);

            // Keyboard
            m_keyBoardHook = new FlexPlugInKeyboardHook(this, null);
            // Keys that trigger a shortcut are not passed on to other handlers.
            m_keyBoardHook.BlockKeysWhenInvoked = true;
            m_keyBoardHook.Hook();

            // Initialize Pedal
            m_pedal = null;
            m_pedalDown = null;

            // Must run after the hook and the play configuration exist and after m_pedal is null,
            // since it sets up shortcut keys and recreates the pedal.
            ResetForm();
            m_args = args;
            // Taken after InitializeComponent, so it is the designer title.
            m_caption = this.Text;
            m_openMode = OPEN_MODE.SESSION_FROM_FILE;
            // Starts at the full row count until a recording or the audio settings read the
            // configured maximum.
            m_maxChannels = MAX_CHANNELS;

            // Volume            
            this.wheVolume.OnAudioControlValueChanged += new EventHandler(OnVolumeChanged);

            // Speed            
            this.wheSpeed.OnAudioControlValueChanged += new EventHandler(OnSpeedChanged);
        }

        /// <summary>
        /// Raised by TReX when the license is reported in use, and shows the menu entry for
        /// choosing another license file.
        /// </summary>
        private void TReX_SoftwareLicenseInUseEvent(Object sender, EventArgs e)
        {
            toolStripSeparator1.Visible = true;
            browseLicenseToolStripMenuItem.Visible = true;
        }

        /// <summary>
        /// Lets the pedal port see every window message, for device arrival and removal and for
        /// input reports, before normal processing; any exception is reported instead of being
        /// thrown out of the message loop.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            try
            {
                if (m_pedal != null)
                {
                    m_pedal.ParseMessages(ref m);
                }
                base.WndProc(ref m);
            }
            catch (Exception exc)
            {
                this.Error(exc);
            }
            return;
        }

        /// <summary>
        /// Turns a pedal report into player actions; it is re-entered on the UI thread when raised
        /// elsewhere, because it changes controls and player state.
        /// </summary>
        private void OnPedalDataRecieved(object sender, UsbLibrary.DataRecievedEventArgs args)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new DataRecievedEventHandler(OnPedalDataRecieved), new object[2] { sender, args });
                }
                else
                {
                    // Only three-byte reports are handled; the second byte is a bit mask with one
                    // bit per pedal switch.
                    if (args.data.Length == 3)
                    {
                        byte data = (byte)args.data[1];

                        logger.Trace("Pedal data received: " + args.ToString());

                        bool isDown;
                        int bit = 1;
                        // Walks ten bits from the lowest, using a one-bit mask shifted left each
                        // time; for example, a mask of 5 marks pedals 1 and 3 as down and all
                        // others as up. Bits past the eighth are never set in a single byte, so
                        // they always read as up.
                        for (int bitNr = 0; bitNr < 10; bitNr++)
                        {
                            isDown = (data & bit) == bit;
                            bit <<= 1;
                            // Actions fire only on a change of state, so holding a pedal down does
                            // not repeat its action; most actions fire on press only.
                            if (isDown != m_pedalDown[bitNr])
                            {
                                m_pedalDown[bitNr] = isDown;
                                switch (m_pedalKeyList[bitNr])
                                {
                                    case PLAYER_ACTION.nothing:
                                        break;

                                    case PLAYER_ACTION.volumedown:
                                        if (isDown)
                                        {
                                            this.KeyInvokeVolumeDown(null);
                                        }
                                        break;

                                    case PLAYER_ACTION.volumeup:
                                        if (isDown)
                                        {
                                            this.KeyInvokeVolumeUp(null);
                                        }
                                        break;

                                    case PLAYER_ACTION.playstop:
                                        if (isDown)
                                        {
                                            // Asking for READY stops playback from PLAY or PAUSE
                                            // and is ignored in other states.
                                            this.SetState(PLAYER_STATE.READY);
                                        }
                                        break;

                                    case PLAYER_ACTION.slower:
                                        if (isDown)
                                        {
                                            this.KeyInvokeSlower(null);
                                        }
                                        break;

                                    case PLAYER_ACTION.faster:
                                        if (isDown)
                                        {
                                            this.KeyInvokeFaster(null);
                                        }
                                        break;

                                    case PLAYER_ACTION.rewind:
                                        if (isDown)
                                        {
                                            btnPlayRewind_Click(null, null);
                                        }
                                        break;

                                    case PLAYER_ACTION.backwards:
                                        if (isDown)
                                        {
                                            btnPlayFBCK_Click(null, null);
                                        }
                                        break;

                                    case PLAYER_ACTION.playpause:
                                        if (isDown)
                                        {
                                            // Toggle: while playing it pauses; otherwise it steps
                                            // back by the rewind-on-resume seconds and then asks
                                            // for PLAY.
                                            if (m_state == PLAYER_STATE.PLAY)
                                            {
                                                this.SetState(PLAYER_STATE.PAUSE);
                                            }
                                            else
                                            {
                                                // Rewind x amount of seconds when pausing to allow the transcriptionist some time                                                
                                                if ((m_rewindOnResume > 0) && (m_playOffset > 0))
                                                {
                                                    // Works in whole seconds; for example, 12500 ms with
                                                    // a 3-second step gives 9500 / 1000 = 9 s, and a
                                                    // result below zero is clamped to 0 by
                                                    // AudiomatrixSetOffset.
                                                    this.AudiomatrixSetOffset((m_playOffset - m_rewindOnResume * 1000)/1000);
                                                }
                                                this.SetState(PLAYER_STATE.PLAY);
                                            }
                                        }
                                        break;

                                    case PLAYER_ACTION.forwards:
                                        // Fast-forward is the one pedal action that uses the
                                        // release as well: pressing speeds playback up and
                                        // releasing restores the chosen speed.
                                        if (isDown)
                                        {
                                            this.btnPlayFFWD_MouseDown(null, null);
                                        }
                                        else
                                        {
                                            this.btnPlayFFWD_MouseUp(null, null);
                                        }
                                        break;
                                }
                            }
                            // The first three bits also light their pedal indicator panels,
                            // whether or not the state changed.
                            switch (bitNr)
                            {
                                case 0: this.pnlPedal1.Visible = isDown; break;
                                case 1: this.pnlPedal2.Visible = isDown; break;
                                case 2: this.pnlPedal3.Visible = isDown; break;
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                this.Error(exc);
            }
            return;
        }

        /// <summary>
        /// A device matching the configured vendor and product ids is connected, so the pedal
        /// indicator is shown; the call is moved to the UI thread first when needed.
        /// </summary>
        private void OnPedalSpecifiedDeviceArrived(object sender, EventArgs e)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    // The re-invoked call gets a null sender and null arguments, which the
                    // UI-thread branch does not use.
                    this.Invoke(new DataRecievedEventHandler(OnPedalSpecifiedDeviceArrived), new object[2]);
                }
                else
                {
                    // We broaden the definition of a pedal to the default state of a foot switch
                    // So the presence of the device now changes the visibility of the status LED's
                    this.pnlPedal.Visible = true;
                }
            }
            catch (Exception exc)
            {
                this.Error(exc);
            }
            return;
        }

        /// <summary>
        /// The matching device was removed, so the pedal indicator is hidden.
        /// </summary>
        private void OnPedalSpecifiedDeviceRemoved(object sender, EventArgs e)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new DataRecievedEventHandler(OnPedalSpecifiedDeviceRemoved), new object[2]);
                }
                else
                {
                    this.pnlPedal.Visible = false;
                }
            }
            catch (Exception exc)
            {
                this.Error(exc);
            }
            return;
        }
        
        /// <summary>
        /// Creates a fresh TReX core bound to this form and its timeline panel, then configures the
        /// timeline, reads the marker filter, reads the shortcut keys and pedal settings, and sets
        /// the idle look. If the core fails to initialize, the form is closed.
        /// </summary>
        private void ResetForm()
        {
            logger.Trace("Resetting form FrmTReXPlay");

            m_trex = new TReX(
                "Transcription",
                this,
                this,
                this,
                this,
                this.btnDummy,
                this.mnuMain,
                this.lblHeaderChannels,
                this.pnlTimeLine);

            try
            {                                
                // Timeline events are wired here so that moving the offset, editing or adding a
                // marker, and passing split boundaries all come back to this form.
                m_trex.m_timeLine.DockingMode = DOCKING_MODE.BOTHCENTER;
                m_trex.m_timeLine.ViewMode = VIEW_MODE.HORIZONTAL;
                m_trex.m_timeLine.AllowMarkerMoving = true;
                m_trex.m_timeLine.OnOffsetChanged += new EventHandler(m_timeLine_OnOffsetChanged);
                m_trex.m_timeLine.OnMarkerEdit += new EventHandler(m_timeLine_OnMarkerEdit);
                m_trex.m_timeLine.OnMarkerAdd += new EventHandler(m_timeLine_OnMarkerAdd);
                m_trex.m_timeLine.OnSplitEnter += new EventHandler(m_timeLine_OnSplitEnter);
                m_trex.m_timeLine.OnSplitLeave += new EventHandler(m_timeLine_OnSplitLeave);
                m_trex.m_timeLine.RefreshInterval = 100;
                // Starts with one empty selection from 0 to 0 and makes it the active one.
                m_trex.m_timeLine.SelectionList.ActiveSelection = m_trex.m_timeLine.SelectionList.Add(0, 0);

                // Read marker filter
                m_trex.m_markerFilterList.Read("trex_marker_filter_transcription.xml");
                m_trex.m_timeLine.MarkerFilterList = m_trex.m_markerFilterList;

                if (!m_trex.Initialize(this))
                {
                    this.Close();
                }
                // No recording is loaded yet, so every channel row stays hidden.
                m_channels = 0;
                m_trex.UpdateGUI(this);

                this.ShowTimeLineParameters();

                tipMain.BackColor = m_trex.m_backcolorPanels;
                tipMain.ForeColor = m_trex.m_forecolor;

                // Only the controls are restyled; m_state itself is not changed here.
                this.SetButtonState(PLAYER_STATE.IDLE);

                this.InitializeShortcutKeys();
                this.InitializePedal();

                // The offset tool starts as the selected timeline mode, and the selection tool can
                // be toggled.
                this.btnTimeLineOffset.CheckBox = true;
                this.btnTimeLineOffset.State = GLOW_STATE.CHECKED;

                this.btnTimeLineSelection.CheckBox = true;
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        /// <summary>
        /// Lowers the master volume by 10, clamped at the wheel's minimum: 5 becomes 0 and 40
        /// becomes 30. The key argument is not used.
        /// </summary>
        private void KeyInvokeVolumeDown(string key)
        {
            wheVolume.Value = (wheVolume.Value - 10 > wheVolume.Minimum ? wheVolume.Value - 10 : wheVolume.Minimum);
        }

        /// <summary>
        /// Raises the master volume by 10, clamped at the maximum: 95 becomes 100.
        /// </summary>
        private void KeyInvokeVolumeUp(string key)
        {
            wheVolume.Value = (wheVolume.Value + 10 < wheVolume.Maximum ? wheVolume.Value + 10 : wheVolume.Maximum);
        }

        /// <summary>
        /// Same as the start button, so pressing it while playing pauses, because SetState turns
        /// PLAY into PAUSE.
        /// </summary>
        private void KeyInvokeStart(string key)
        {
            btnPlayStart_Click(null, null);
        }

        private void KeyInvokeStop(string key)
        {
            btnPlayStop_Click(null, null);
        }

        /// <summary>
        /// Lowers the speed by 10 percent, clamped at the wheel minimum of 50 set in the designer:
        /// 55 becomes 50.
        /// </summary>
        private void KeyInvokeSlower(string key)
        {
            wheSpeed.Value = (wheSpeed.Value - 10 > wheSpeed.Minimum ? wheSpeed.Value - 10 : wheSpeed.Minimum);
        }

        /// <summary>
        /// Raises the speed by 10 percent, clamped at the wheel maximum of 200.
        /// </summary>
        private void KeyInvokeFaster(string key)
        {
            wheSpeed.Value = (wheSpeed.Value + 10 < wheSpeed.Maximum ? wheSpeed.Value + 10 : wheSpeed.Maximum);
        }

        private void KeyInvokePlayRewind(string key)
        {
            btnPlayRewind_Click(null, null);
        }

        private void KeyInvokePlayFBCK(string key)
        {
            btnPlayFBCK_Click(null, null);
        }

        private void KeyInvokePlayFFWDStart(string key)
        {
            btnPlayFFWD_MouseDown(null, null);
        }

        private void KeyInvokePlayFFWDStop(string key)
        {
            btnPlayFFWD_MouseUp(null, null);
        }

        /// <summary>
        /// Rebuilds the keyboard shortcut table from the configuration; it is called at startup and
        /// again after the shortcut key settings are saved.
        /// </summary>
        private void InitializeShortcutKeys()
        {
            try
            {
                logger.Trace("Initializing shortcut keys");

                // Both modifier rules apply to every shortcut in the list.
                m_keyBoardHook.KeyInvokeList.CtrlHasToBeDown = m_trex.m_flexGUI.GetVariableBoolValue("playbackKeyCtrlNeeded");
                m_keyBoardHook.KeyInvokeList.ShiftHasToBeDown = m_trex.m_flexGUI.GetVariableBoolValue("playbackKeyShiftNeeded");

                // Remove existing shortcut keys
                m_keyBoardHook.KeyInvokeList.Clear();

                this.m_keyBoardHook.KeyInvokeList.Add(
                    m_trex.m_flexGUI.GetVariableStringValue("playbackKeyVolumeDown"),
                    new KeyInvoke.DelegateKeyInvoke(this.KeyInvokeVolumeDown), null);
                this.m_keyBoardHook.KeyInvokeList.Add(
                    m_trex.m_flexGUI.GetVariableStringValue("playbackKeyVolumeUp"),
                    new KeyInvoke.DelegateKeyInvoke(this.KeyInvokeVolumeUp), null);

                this.m_keyBoardHook.KeyInvokeList.Add(
                    m_trex.m_flexGUI.GetVariableStringValue("playbackKeyPlayPause"),
                    new KeyInvoke.DelegateKeyInvoke(this.KeyInvokeStart), null);
                this.m_keyBoardHook.KeyInvokeList.Add(
                    m_trex.m_flexGUI.GetVariableStringValue("playbackKeyStop"),
                    new KeyInvoke.DelegateKeyInvoke(this.KeyInvokeStop), null);

                this.m_keyBoardHook.KeyInvokeList.Add(
                    m_trex.m_flexGUI.GetVariableStringValue("playbackKeySlower"),
                    new KeyInvoke.DelegateKeyInvoke(this.KeyInvokeSlower), null);
                this.m_keyBoardHook.KeyInvokeList.Add(
                    m_trex.m_flexGUI.GetVariableStringValue("playbackKeyFaster"),
                    new KeyInvoke.DelegateKeyInvoke(this.KeyInvokeFaster), null);

                this.m_keyBoardHook.KeyInvokeList.Add(
                    m_trex.m_flexGUI.GetVariableStringValue("playbackKeyRewind"),
                    new KeyInvoke.DelegateKeyInvoke(this.KeyInvokePlayRewind), null);
                this.m_keyBoardHook.KeyInvokeList.Add(
                    m_trex.m_flexGUI.GetVariableStringValue("playbackKeyBck"),
                    new KeyInvoke.DelegateKeyInvoke(this.KeyInvokePlayFBCK), null);
                // Fast-forward has both a press and a release delegate, so it lasts only while the
                // key is held.
                this.m_keyBoardHook.KeyInvokeList.Add(
                    m_trex.m_flexGUI.GetVariableStringValue("playbackKeyFfwd"),
                    new KeyInvoke.DelegateKeyInvoke(this.KeyInvokePlayFFWDStart),
                    new KeyInvoke.DelegateKeyInvoke(this.KeyInvokePlayFFWDStop));
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        /// <summary>
        /// Reads the ten pedal bit actions and recreates the USB port for the configured vendor and
        /// product ids; it is called at startup and after the pedal settings are saved.
        /// </summary>
        private void InitializePedal()
        {
            try
            {
                logger.Trace("Initializagin pedal");

                this.m_pedalKeyList = new PLAYER_ACTION[10];
                this.m_pedalDown = new bool[10];
                for (int i = 0; i < this.m_pedalKeyList.Length; i++)
                {
                    // A value that does not parse falls back to PLAYER_ACTION.nothing, so a bit
                    // with no mapping does nothing.
                    this.m_pedalKeyList[i] = (PLAYER_ACTION)m_trex.ParseEnum(typeof(PLAYER_ACTION),
                        m_trex.m_flexGUI.GetVariableStringValue("playbackPedalControl" + (i + 1).ToString()), true, PLAYER_ACTION.nothing);
                    this.m_pedalDown[i] = false;
                }

                // There can only be one else the second one will not be able to talk to the device
                if (this.m_pedal != null)
                {
                    this.m_pedal.UnregisterHandle();
                    this.m_pedal.Dispose();
                    this.m_pedal = null;
                }

                // Adding the port to components means the form's Dispose also disposes it.
                this.m_pedal = new UsbLibrary.UsbHidPort(components);
                this.m_pedal.VendorId = m_trex.m_flexGUI.GetVariableHexValue("playbackPedalVendorID");
                this.m_pedal.ProductId = m_trex.m_flexGUI.GetVariableHexValue("playbackPedalProductID");
                this.m_pedal.OnSpecifiedDeviceArrived += new EventHandler(this.OnPedalSpecifiedDeviceArrived);
                this.m_pedal.OnSpecifiedDeviceRemoved += new EventHandler(this.OnPedalSpecifiedDeviceRemoved);
                this.m_pedal.OnDataRecieved += new DataRecievedEventHandler(this.OnPedalDataRecieved);
                // Registers for device notifications on this window; WndProc then passes the
                // messages to the port.
                this.m_pedal.RegisterHandle(this.Handle);

                m_rewindOnResume = m_trex.m_flexGUI.GetVariableIntValue("playbackRewindOnResume");
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        /// <summary>
        /// Shows or hides the split and export buttons from the "options" settings; it runs when
        /// the form is shown and after the options are saved.
        /// </summary>
        private void InitializeOptions()
        {
            bool bShowSplitButtons = m_trex.m_flexGUI.GetVariableBoolValue("showSplitButtons");
            bool bShowExportButton = m_trex.m_flexGUI.GetVariableBoolValue("showExportButton");

            this.btnTimeSplitMarkers.Visible = bShowSplitButtons;
            this.btnTimeSplitInterval.Visible = bShowSplitButtons;
            this.btnTimeSplitCount.Visible = bShowSplitButtons;
            this.btnRecordingSplit.Visible = bShowSplitButtons;

            this.btnSessionExport.Visible = bShowExportButton;
        }

        /// <summary>
        /// Both matrices are torn down before the core is disposed, because AudioMatrixDelete uses
        /// the core for the wait cursor and error reporting.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.AudioMatrixDelete(m_trex.m_audioMatrix);
            this.AudioMatrixDelete(m_audioMatrixSplit);

            m_trex.Dispose();

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion 

        #region IFlexPlugIn Members
      
        /// <summary>
        /// Needed by IFlexPlugIn.
        /// Reports an error raised by a plugin
        /// </summary>
        bool IFlexPlugIn.FlexPlugInError(FlexPlugInBase flexPlugIn, string pluginError, string info)
        {
            // Before the core exists, errors cannot be shown, so false is returned.
            if (m_trex == null)
            {
                return false;
            }

            m_trex.ApplicationError("Error '" + pluginError + "' in plugin '" + flexPlugIn.Name, info);

            return true;
        }

        #endregion IFlexPlugIn Members

        /// <summary>
        /// Writes the position label text, moving to the label's thread when called from another
        /// one, since position updates can come from plug-in events.
        /// </summary>
        private void SetOffset(string offset)
        {
            if (this.lblTimestampOffset.InvokeRequired)
            {
                this.lblTimestampOffset.Invoke(new System.EventHandler(delegate { SetOffset(offset); }));
                return;
            }
            this.lblTimestampOffset.Text = offset;
        }

        /// <summary>
        /// Records a new position in milliseconds and shows it on the offset bar, the label and the
        /// timeline. While playing or splitting, once every input has reported its end, it stops
        /// playback and returns false. Any exception also returns false.
        /// </summary>
        private bool SetOffset(int offset)
        {
            try
            {
                this.m_playOffset = offset;

                this.ofcOffset.Offset = m_playOffset;

                this.SetOffset(m_trex.GetTimeSpanString(m_playOffset));
                m_trex.m_timeLine.SetOffset(this.m_playOffset);

                // The end check runs only during PLAY or SPLIT, so moving the position while
                // paused or ready never stops anything.
                if ((m_state == PLAYER_STATE.PLAY) || (m_state == PLAYER_STATE.SPLIT))
                {
                    if ((m_playConfig != null) && (m_playConfig.Recording != null))
                    {
                        if (this.ChannelsAreFinished)
                        {
                            this.SetState(PLAYER_STATE.READY);
                            return false;
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Handles events from an audio matrix plug-in: "block.s" updates a channel's level meter,
        /// "input.EOS" records an input's end, and "input.offset" advances the position. Every
        /// event reads "id" and "value" as integers first.
        /// </summary>
        bool IFlexPlugIn.FlexPlugInEvent(FlexPlugInBase flexPlugIn, string pluginEvent, FlexArgList eventArgs, string info)
        {
            int channel;
            int offset;

            try
            {
                // AudioMatrix Events
                if (flexPlugIn is FlexPlugInAudioMatrix)
                {
                    Int32.TryParse(eventArgs.GetArgValue("id"), out channel);
                    Int32.TryParse(eventArgs.GetArgValue("value"), out offset);

                    switch (pluginEvent)
                    {
                        case "block.s": // channel
                            // Here the parsed "value" is a level, not an offset, and is passed to
                            // the channel's meter.
                            m_channelList[channel - 1].Level = offset;
                            break;

                        case "input.EOS":
                            // The end-of-stream flag is true only for the exact string "ZALROREN_TRUE".
                            // The plugin's ids are 1-based, hence channel-1.
                            m_b_channelsAreFinished[channel-1] = ("ZALROREN_TRUE" == eventArgs.GetArgValue("value"));
                            // Only the event that finishes the last unfinished input stops
                            // playback.
                            if ((m_b_channelsAreFinished[channel-1] == true) && (this.ChannelsAreFinished))
                            {
                                this.SetState(PLAYER_STATE.READY);
                            }
                            break;
                                           
                        case "input.offset":
                            // Only forward moves are accepted here, so a late event after a
                            // backward seek cannot pull the position ahead again. Backward seeks
                            // call SetOffset directly.
                            if ((offset > m_playOffset) && this.SetOffset(offset))
                            {
                                if (((m_state == PLAYER_STATE.PLAY) || (m_state == PLAYER_STATE.SPLIT)) && (m_trex.LicenseApplication.DemoTranscription))
                                {
                                    // In demo mode, playback stops once the position passes the
                                    // demo maximum.
                                    if (m_playOffset > m_trex.LicenseApplication.DemoMaximum.TotalMilliseconds)
                                    {
                                        // Stop playing; the notice is for playing, the state before the stop
                                        bool b_playing = (m_state == PLAYER_STATE.PLAY);
                                        this.SetState(PLAYER_STATE.READY);
                                        // The license notice is shown only when normal playback
                                        // was stopped, not when a split was, and the form is
                                        // disabled while it is open.
                                        if (b_playing)
                                        {
                                            this.Invoke(new System.EventHandler(delegate
                                            {
                                                this.Enabled = false;
                                            }));
                                            m_trex.Notify("License information", m_trex.LicenseApplication.LicenseInfoTranscription, 400, 250);
                                            this.Invoke(new System.EventHandler(delegate
                                            {
                                                this.Enabled = true;
                                            }));
                                        }
                                    }
                                }
                            }
                            break;

                        default:
                            break;
                    }
                }
            }
            catch (Exception exc)
            {
                this.m_trex.ExceptionError(exc);
                return false;
            }
            return true;
        }

        #region ITReX Members

        public void AddMarker(string type, string id, string name, string info)
        {

        }

        public void RemoteRequest(string request, string param)
        {
        }

        /// <summary>
        /// Whole seconds only: 65999 ms gives 65 seconds.
        /// </summary>
        public TimeSpan GetTimeOffset()
        {
            return new TimeSpan(0, 0, m_playOffset / 1000);
        }

        public string GetWorkingDirectory()
        {
            try
            {
                return m_trex.m_workingDir;
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
            return null;
        }
        #endregion

        #region State Transition
        /// <summary>
        /// The player state machine: it acts only on the transitions listed below and keeps m_state
        /// unchanged whenever the work for a transition fails. Requests that are not listed are
        /// ignored. In every case the controls are restyled for the resulting state.
        /// </summary>
        private void SetState(PLAYER_STATE state)
        {
            try
            {
                #region switch m_state

                switch (m_state)
                {
                    #region case IDLE
                    case PLAYER_STATE.IDLE:

                        switch (state)
                        {
                            case PLAYER_STATE.READY:
                                // Leaving IDLE always goes through opening a session, which shows
                                // a dialog chosen by m_openMode.
                                if (SessionOpenAndUse())
                                {
                                    m_state = PLAYER_STATE.READY;
                                }
                                break;
                        }
                        break;
                    #endregion case IDLE

                    #region case READY
                    case PLAYER_STATE.READY:

                        switch (state)
                        {
                            case PLAYER_STATE.IDLE:
                                // Closing can be cancelled by the user in the save prompt, and the
                                // state then stays READY.
                                if (SessionClose())
                                {
                                    m_state = PLAYER_STATE.IDLE;
                                }
                                break;

                            case PLAYER_STATE.PLAY:
                                // Row layout changes to play mode only after the matrix has
                                // started.
                                if (this.AudioMatrixStart())
                                {
                                    ArrangeChannels(false);
                                    m_state = PLAYER_STATE.PLAY;
                                }
                                break;

                            case PLAYER_STATE.SPLIT:
                                // Reaches SPLIT only after the user confirms and the split matrix
                                // has started.
                                if (StartSplitting())
                                {
                                    m_state = PLAYER_STATE.SPLIT;
                                }
                                break;

                            default:
                                break;
                        }
                        break;
                    #endregion case READY

                    #region case PLAY
                    case PLAYER_STATE.PLAY:

                        switch (state)
                        {
                            case PLAYER_STATE.READY:
                                // Rows are made selectable again before the matrix is torn down,
                                // and AudioMatrixStop also resets the position to 0.
                                ArrangeChannels(true);
                                this.AudioMatrixStop();                                
                                m_state = PLAYER_STATE.READY;
                                break;

                            // Asking for PLAY while playing pauses, which lets one start control
                            // or key toggle between playing and pausing.
                            case PLAYER_STATE.PLAY:
                                m_trex.m_audioMatrix.Pause(true);
                                m_state = PLAYER_STATE.PAUSE;
                                break;

                            case PLAYER_STATE.PAUSE:
                                m_trex.m_audioMatrix.Pause(true);
                                m_state = PLAYER_STATE.PAUSE;
                                break;

                            default:
                                break;
                        }
                        break;
                    #endregion case PLAY

                    #region case SPLIT
                    case PLAYER_STATE.SPLIT:

                        switch (state)
                        {
                            case PLAYER_STATE.READY:
                                // Finishing or cancelling a split writes the new recordings, then
                                // moves the position back to the start.
                                this.StopSplitting();
                                this.m_state = PLAYER_STATE.READY;
                                this.SetOffset(0);
                                break;

                            default:
                                break;
                        }
                        break;
                    #endregion

                    #region case PAUSE
                    case PLAYER_STATE.PAUSE:

                        switch (state)
                        {
                            case PLAYER_STATE.READY:
                                ArrangeChannels(true);
                                this.AudioMatrixStop();
                                this.m_state = PLAYER_STATE.READY;
                                break;

                            case PLAYER_STATE.PLAY:
                                // Resuming unpauses the same matrix, so the position is kept.
                                m_trex.m_audioMatrix.Pause(false);
                                m_state = PLAYER_STATE.PLAY;
                                break;
                            default:
                                break;
                        }
                        break;
                    #endregion case PAUSE

                    default:
                        break;
                }

                #endregion switch m_state
                
                // Runs for ignored requests as well, so the controls always match m_state.
                this.SetButtonState(m_state);
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        private void OffsetSetColor(Color color)
        {
            try
            {
                this.ofcOffset.Color = color;
            } 
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        /// <summary>
        /// Sets which buttons and menus are enabled and the timeline and offset bar colours for a
        /// state: grey for IDLE, blue for READY, green for PLAY, red for SPLIT and orange for
        /// PAUSE. When called from another thread it is queued with BeginInvoke, so it runs later.
        /// </summary>
        private void SetButtonState(PLAYER_STATE playState)
        {
            try
            {
                if (this.InvokeRequired == true)
                {
                    this.BeginInvoke(new System.EventHandler(
                        delegate { this.SetButtonState(playState); }));
                }
                else
                {
                    switch (playState)
                    {
                        #region case IDLE

                        case PLAYER_STATE.IDLE:

                            // In IDLE no transport or session button works, and only new and open
                            // are enabled.
                            btnPlayStart.SetState(GLOW_STATE.IDLE, false);
                            btnPlayPause.SetState(GLOW_STATE.IDLE, false);
                            btnPlayStop.SetState(GLOW_STATE.IDLE, false);
                            btnPlayRewind.SetState(GLOW_STATE.IDLE, false);
                            btnPlayFBCK.SetState(GLOW_STATE.IDLE, false);
                            btnPlayFFWD.SetState(GLOW_STATE.IDLE, false);

                            btnRecordingSplit.SetState(GLOW_STATE.IDLE, false);
                            btnSessionExport.SetState(GLOW_STATE.IDLE, false);
                            this.cboTrackSelection.Enabled = false;

                            fileToolStripMenuItem1.Enabled = true;
                            this.newToolStripMenuItem.Enabled = true;
                            openFromFileToolStripMenuItem.Enabled = true;
                            this.closeToolStripMenuItem.Enabled = false;
                            this.saveSessionToolStripMenuItem.Enabled = false;
                            this.saveSessionAsToolStripMenuItem.Enabled = false;

                            this.m_trex.m_timeLine.ColorZoomBar = Color.LightGray;
                            this.m_trex.m_timeLine.ColorOffset = Color.LightGray;
                            this.m_trex.m_timeLine.ColorSplit = Color.LightGray;
                            this.m_trex.m_timeLine.ColorSelection = Color.Gray;

                            this.audioToolStripMenuItem.Enabled = true;
                            this.wheVolume.Enabled = false;
                            this.lblVolume.Enabled = false;
                            this.wheSpeed.Enabled = false;
                            this.chkSpeed.Enabled = false;
                            
                            this.OffsetSetColor(Color.LightGray);
                            break;

                        #endregion case IDLE

                        #region case READY

                        case PLAYER_STATE.READY:

                            // In READY only start, split and export are enabled, and the track
                            // selector can change the recording.
                            btnPlayStart.SetState(GLOW_STATE.IDLE, true);
                            btnPlayPause.SetState(GLOW_STATE.IDLE, false);
                            btnPlayStop.SetState(GLOW_STATE.IDLE, false);
                            btnPlayRewind.SetState(GLOW_STATE.IDLE, false);
                            btnPlayFBCK.SetState(GLOW_STATE.IDLE, false);
                            btnPlayFFWD.SetState(GLOW_STATE.IDLE, false);

                            btnRecordingSplit.SetState(GLOW_STATE.IDLE, true);
                            this.btnSessionExport.SetState(GLOW_STATE.IDLE, true);
                            this.cboTrackSelection.Enabled = true;

                            fileToolStripMenuItem1.Enabled = true;
                            this.newToolStripMenuItem.Enabled = false;
                            openFromFileToolStripMenuItem.Enabled = false;
                            this.closeToolStripMenuItem.Enabled = true;

                            this.m_trex.m_timeLine.ColorZoomBar = Color.FromArgb(0, 100, 255);
                            this.m_trex.m_timeLine.ColorOffset = Color.FromArgb(0, 100, 255);
                            this.m_trex.m_timeLine.ColorSplit = Color.FromArgb(0, 100, 255);
                            this.m_trex.m_timeLine.ColorSelection = Color.FromArgb(0, 50, 127);

                            this.audioToolStripMenuItem.Enabled = true;
                            this.wheVolume.Enabled = false;
                            this.lblVolume.Enabled = false;
                            this.wheSpeed.Enabled = false;
                            this.chkSpeed.Enabled = false;
                            this.OffsetSetColor(Color.FromArgb(0, 100, 255));
                            break;

                        #endregion case READY

                        #region case PLAY

                        case PLAYER_STATE.PLAY:

                            // While playing, the start glow shows as checked and the file menu is
                            // locked, so the session cannot change under the running matrix.
                            btnPlayStart.SetState(GLOW_STATE.CHECKED, false);
                            btnPlayPause.SetState(GLOW_STATE.IDLE, true);
                            btnPlayStop.SetState(GLOW_STATE.IDLE, true);
                            btnPlayRewind.SetState(GLOW_STATE.IDLE, true);
                            btnPlayFBCK.SetState(GLOW_STATE.IDLE, true);
                            btnPlayFFWD.SetState(GLOW_STATE.IDLE, true);
                            
                            btnRecordingSplit.SetState(GLOW_STATE.IDLE, false);
                            this.btnSessionExport.SetState(GLOW_STATE.IDLE, false);
                            this.cboTrackSelection.Enabled = false;
                            fileToolStripMenuItem1.Enabled = false;

                            this.m_trex.m_timeLine.ColorZoomBar = Color.LimeGreen;
                            this.m_trex.m_timeLine.ColorOffset = Color.LimeGreen;
                            this.m_trex.m_timeLine.ColorSplit = Color.LimeGreen;
                            this.m_trex.m_timeLine.ColorSelection = Color.Green;

                            this.audioToolStripMenuItem.Enabled = false;
                            // Volume and speed can be changed only while playing; in every other
                            // state they are disabled.
                            this.wheVolume.Enabled = true;
                            this.lblVolume.Enabled = true;
                            this.wheSpeed.Enabled = true;
                            this.chkSpeed.Enabled = true;
                            this.OffsetSetColor(Color.LimeGreen);
                            break;

                        #endregion case PLAY

                        #region case SPLIT

                        case PLAYER_STATE.SPLIT:

                            btnPlayStart.SetState(GLOW_STATE.IDLE, false);
                            btnPlayPause.SetState(GLOW_STATE.IDLE, false);
                            // During a split only stop works, which finishes the split.
                            btnPlayStop.SetState(GLOW_STATE.IDLE, true);
                            btnPlayRewind.SetState(GLOW_STATE.IDLE, false);
                            btnPlayFBCK.SetState(GLOW_STATE.IDLE, false);
                            btnPlayFFWD.SetState(GLOW_STATE.IDLE, false);

                            btnRecordingSplit.SetState(GLOW_STATE.CHECKED, false);
                            this.btnSessionExport.SetState(GLOW_STATE.IDLE, false);
                            this.cboTrackSelection.Enabled = false;
                            fileToolStripMenuItem1.Enabled = false;

                            this.m_trex.m_timeLine.ColorZoomBar = Color.Red;
                            this.m_trex.m_timeLine.ColorOffset = Color.Red;
                            this.m_trex.m_timeLine.ColorSplit = Color.Red;
                            this.m_trex.m_timeLine.ColorSelection = Color.FromArgb(100, 0, 0);

                            this.audioToolStripMenuItem.Enabled = false;
                            this.wheVolume.Enabled = false;
                            this.lblVolume.Enabled = false;
                            this.wheSpeed.Enabled = false;
                            this.chkSpeed.Enabled = false;

                            this.OffsetSetColor(Color.Red);

                            break;

                        #endregion

                        #region case PAUSE

                        case PLAYER_STATE.PAUSE:
                            // While paused, start resumes and stop ends playback, but seeking
                            // buttons are disabled.
                            btnPlayStart.SetState(GLOW_STATE.IDLE, true);
                            btnPlayPause.SetState(GLOW_STATE.CHECKED, false);
                            btnPlayStop.SetState(GLOW_STATE.IDLE, true);
                            btnPlayRewind.SetState(GLOW_STATE.IDLE, false);
                            btnPlayFBCK.SetState(GLOW_STATE.IDLE, false);
                            btnPlayFFWD.SetState(GLOW_STATE.IDLE, false);

                            btnRecordingSplit.SetState(GLOW_STATE.IDLE, false);
                            this.btnSessionExport.SetState(GLOW_STATE.IDLE, false);
                            this.cboTrackSelection.Enabled = false;
                            fileToolStripMenuItem1.Enabled = false;

                            this.m_trex.m_timeLine.ColorZoomBar = Color.FromArgb(255, 127, 0);
                            this.m_trex.m_timeLine.ColorOffset = Color.FromArgb(255, 127, 0);
                            this.m_trex.m_timeLine.ColorSplit = Color.FromArgb(255, 127, 0);
                            this.m_trex.m_timeLine.ColorSelection = Color.FromArgb(127, 63, 0);

                            this.audioToolStripMenuItem.Enabled = false;
                            this.wheVolume.Enabled = false;
                            this.lblVolume.Enabled = false;
                            this.wheSpeed.Enabled = false;
                            this.chkSpeed.Enabled = false;
                            this.OffsetSetColor(Color.FromArgb(255, 127, 0));
                            break;

                        #endregion case PAUSE

                        default:

                            break;
                    }
                }
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        /// <summary>
        /// True if any of the first m_maxChannels rows has a media number; otherwise it shows an
        /// error and returns false.
        /// </summary>
        private bool AtLeastOneChannelSelected()
        {
            try
            {
                for (int i = 0; i < m_maxChannels; i++)
                {
                    if (m_channelList[i].Number != 0)
                    {
                        return true;
                    }
                }
                this.Error("No channels selected", "Can't start playback when no channels are selected. Please select at least one channel.");                
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
            return false;
        }

        /// <summary>
        /// Builds and starts the playback matrix: create, configure the graph, make the
        /// configuration, set the channel mix, start, then seek to the current position. It returns
        /// the matrix start result, or false when no channel is selected.
        /// </summary>
        private bool AudioMatrixStart()
        {
            bool res = false;
            try
            {
                if (!this.AtLeastOneChannelSelected())
                {
                    return false;
                }
                
                // First create the audiomatrix
                AudiomatrixCreate();

                // Initialize the audiomatrix
                this.AudioMatrixInitialize();

                // Make configuration
                m_trex.m_audioMatrix.ApfMakeConfiguration();

                // Mix de channels to mono to the outputs
                this.ChannelMixAll();
                                
                // Start playing
                res = m_trex.m_audioMatrix.Start();
                // The flag is set before the seek, because AudiomatrixSetOffset sends the new
                // offset to the inputs only when the matrix is marked ready.
                m_b_audioMatrixIsReady = true;

                // Resumes at the kept position, in seconds; for example, 9500 ms resumes at 9 s.
                this.AudiomatrixSetOffset(m_playOffset/1000);
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
            return res;
        }

        /// <summary>
        /// Stops and destroys the playback matrix and resets the position to 0. Clearing the ready
        /// flag first makes a nested call, such as one from a position update, return at once.
        /// </summary>
        private bool AudioMatrixStop()
        {
            bool res = false;
            try
            {
                if (!m_b_audioMatrixIsReady)
                {
                    return false;
                }

                m_b_audioMatrixIsReady = false;

                if (m_trex.m_audioMatrix != null)
                {
                    // Any pause is cleared before the matrix is stopped.
                    m_trex.m_audioMatrix.Pause(false);
                    res = m_trex.m_audioMatrix.Stop();
                    this.AudioMatrixDeInitialize(m_trex.m_audioMatrix);
                    this.AudioMatrixDelete(m_trex.m_audioMatrix);
                    // The field is cleared so later volume and speed calls see there is no matrix.
                    m_trex.m_audioMatrix = null;
                }

                SetOffset(0);
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
            return res;
        }

        #endregion State Transition

        #region Audiomatrix Routine

        /// <summary>
        /// Set the offset of the recording to x seconds
        /// </summary>
        /// <param name="offset"></param>
        private void AudiomatrixSetOffset(int offset)
        {
            // Ignored during a split, so the split run always covers the whole recording.
            try
            {
                if (m_state == PLAYER_STATE.SPLIT)
                {
                    return;
                }
                // A jump back past the start (back 5 s, rewind on resume) starts at 0.
                if (offset < 0)
                {
                    // For example, back 5 seconds from 3000 ms gives -2000 / 1000 = -2, which
                    // becomes 0 here.
                    offset = 0;
                }
                // The display is updated even when no matrix is running, so the position can be
                // set while READY.
                this.SetOffset(offset * 1000);

                if (m_state == PLAYER_STATE.IDLE)
                {
                    return;
                }
                if ((m_playConfig.MediaList == null) || (m_trex == null) || !m_b_audioMatrixIsReady)
                {
                    return;
                }

                // Each active input gets the new position in milliseconds, for example
                // "value=42000" for 42 seconds; inputs are numbered from 1, like the channel rows.
                for (int channel = 0; channel < m_maxChannels; channel++)
                {
                    if (m_channelList[channel].Number != 0)
                    {
                        m_trex.m_audioMatrix.IODeSerializeConfiguration(
                            "[inputparamset idinput=" + (channel + 1).ToString() + " name=newoffset value=" + offset * 1000 + "/]");
                    }
                }
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        /// <summary>
        /// The timeline's offset is passed on unchanged as seconds.
        /// </summary>
        private void m_timeLine_OnOffsetChanged(object sender, EventArgs e)
        {
            try
            {
                OnOffsetChangedEventArgs args = ((OnOffsetChangedEventArgs)e);
                
                AudiomatrixSetOffset(args.Offset);
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        /// <summary>
        /// Opens the marker dialog for an existing marker, with the country list when the central
        /// settings provide one; an Abort result deletes the marker, and any other result re-sorts
        /// the list in case its time changed.
        /// </summary>
        private void m_timeLine_OnMarkerEdit(object sender, EventArgs e)
        {
            try
            {
                Marker marker = ((OnMarkerEditEventArgs)e).Marker;
                FrmMarker frmMarker;

                if (m_trex.m_centralSettings != null)
                {
                    if (m_trex.m_centralSettings.CountryList != null)
                    {
                        frmMarker = new FrmMarker(m_trex,
                            marker, true, true, false,
                            m_trex.m_centralSettings.CountryList.DataList,
                            m_trex.m_timeLine.ShowMarkerInfo);
                    }
                    else
                    {
                        frmMarker = new FrmMarker(m_trex, marker, true, true, false);
                    }
                }
                else
                {
                    frmMarker = new FrmMarker(m_trex, marker, true, true, false);
                }

                if (DialogResult.Abort == frmMarker.ShowDialog())
                {
                    // ArrayList.Remove sets no change flag: the session is marked changed here
                    m_playConfig.Recording.MarkerList.Remove(marker);
                    m_playConfig.Recording.MarkerList.Changed = true;
                }
                else
                {
                    m_trex.m_timeLine.MarkerList.SortByTimeOffset();
                }
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        /// <summary>
        /// Creates a "User" marker at the clicked timeline offset and adds it only if the dialog
        /// returns OK, then keeps the list sorted by time.
        /// </summary>
        private void m_timeLine_OnMarkerAdd(object sender, EventArgs e)
        {
            try
            {
                OnMarkerAddEventArgs args = ((OnMarkerAddEventArgs)e);
                Marker marker = new Marker(this, "User", null, null, null, new DateTime(), args.Offset, true);
                FrmMarker frmMarker;

                if (m_trex.m_centralSettings != null)
                {
                    if (m_trex.m_centralSettings.CountryList != null)
                    {
                        frmMarker = new FrmMarker(m_trex,
                            marker, false, true, false,
                            m_trex.m_centralSettings.CountryList.DataList,
                            m_trex.m_timeLine.ShowMarkerInfo);
                    }
                    else
                    {
                        frmMarker = new FrmMarker(m_trex, marker, false, true, false);
                    }
                }
                else
                {
                    frmMarker = new FrmMarker(m_trex, marker, false, true, false);
                }
                if (DialogResult.OK == frmMarker.ShowDialog())
                {
                    m_trex.m_timeLine.MarkerList.Add(marker);
                    m_trex.m_timeLine.MarkerList.SortByTimeOffset();
                }
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        /// <summary>
        /// While splitting, each time playback enters a split selection, each track's split output
        /// file is renamed to a name built from the selection's start in seconds, so the following
        /// audio goes to a new file.
        /// </summary>
        private void m_timeLine_OnSplitEnter(object sender, EventArgs e)
        {
            Selection selection;
            Media media;
            String resultFileName;
            // Track outputs start at 51 and follow the same track order as SplitRecordingMedia, so
            // each output id matches its track.
            int outputIdx = 51;

            try
            {
                if (m_state != PLAYER_STATE.SPLIT)
                {
                    return;
                }
                if (m_audioMatrixSplit == null)
                {
                    return;
                }
                selection = ((OnSplitEventArgs)e).Split;

                foreach (Track track in m_playConfig.Recording.TrackList)
                {
                    // A track with other than exactly one media file stops the renaming for all
                    // tracks.
                    if (track.MediaList.Count != 1)
                    {
                        return;
                    }
                    media = (Media)track.MediaList[0];

                    // For example, a selection starting at 600000 ms gives 600 seconds for the
                    // file name.
                    resultFileName = Recording.SplitFileName(media.FileName, (int)(selection.Left / 1000));
                    m_audioMatrixSplit.IODeSerializeConfiguration(
                        "[outputparamset idoutput=" + outputIdx.ToString() +
                        " name=newfilename value=\"" + resultFileName + "\"/]");
                    outputIdx += 1;
                }
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        private void m_timeLine_OnSplitLeave(object sender, EventArgs e)
        {
            Selection selection;
            try
            {
                selection = ((OnSplitEventArgs)e).Split;
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        #endregion Audiomatrix Routine

        #region SessionRoutine

        /// <summary>
        /// SessionOpenAndUse
        /// </summary>
        /// <returns></returns>
        private bool SessionOpenAndUse()
        {
            Session session = null;
            String sessionDir = null;
            try
            {
                // First close the current session
                if (!SessionClose())
                {
                    return false;
                }

                // Read the data directory from the configuration
                sessionDir = m_trex.m_flexGUI.GetVariableStringValue("dataDirectoryTemplate").Replace("\\\\", "\\");

                FrmSessionOverview frmSessionOverview;

                switch (m_openMode)
                {
                    case OPEN_MODE.SESSION_FROM_OVERVIEW:

                        frmSessionOverview = new FrmSessionOverview(m_trex, sessionDir, true, false);
                        if (DialogResult.OK != frmSessionOverview.ShowDialog())
                        {
                            return false;
                        }
                        session = frmSessionOverview.Session;
                        if (null == session)
                        {
                            return false;
                        }
                        break;

                    case OPEN_MODE.AUDIO_FILE:

                        dlgOpenFromFile.Title = "Open from audio file ...";
                        dlgOpenFromFile.FileName = "";
                        dlgOpenFromFile.Filter = "MP3 files (*.mp3)|*.mp3|WAV files (*.wav)|*.wav";
                        dlgOpenFromFile.DefaultExt = ".mp3";
                        dlgOpenFromFile.InitialDirectory = sessionDir;
                        dlgOpenFromFile.RestoreDirectory = true;
                        dlgOpenFromFile.Multiselect = false;

                        if (DialogResult.OK != dlgOpenFromFile.ShowDialog(this))
                        {
                            return false;
                        }
                        // An audio file becomes a new session without a session file.
                        session = new Session(this, dlgOpenFromFile.FileName);
                        break;

                    default:

                        dlgOpenFromFile.Title = "Open from session file ...";
                        dlgOpenFromFile.FileName = "";
                        dlgOpenFromFile.Filter = "TReX session files (*.txs)|*.txs";
                        dlgOpenFromFile.DefaultExt = ".txs";
                        dlgOpenFromFile.InitialDirectory = sessionDir;
                        dlgOpenFromFile.RestoreDirectory = true;
                        dlgOpenFromFile.Multiselect = false;

                        if (DialogResult.OK != dlgOpenFromFile.ShowDialog(this))
                        {
                            return false;
                        }
                        session = new Session(this, dlgOpenFromFile.FileName, true);
                        break;
                }

                bool ok = this.SessionUse(session);

                // SessionUse clears the change flag, so a session made from an audio file is
                // marked changed afterwards to make closing or exiting prompt for a save.
                if (m_openMode == OPEN_MODE.AUDIO_FILE)
                {
                    // Mark the session changed
                    session.Changed = true;
                }

                return ok;
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
            return false;
        }

        /// <summary>
        /// SessionUse
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        private bool SessionUse(Session session)
        {
            try
            {
                // While set, selecting index 0 below does not trigger a second recording load
                // through the change handler.
                m_b_initializeSession = true;

                // Initialize the recording selector
                cboTrackSelection.Items.Clear();
                cboTrackSelection.Text = "Recording 1";
                for (int i = 0; i < session.RecordingList.Count; i++)
                {
                    this.cboTrackSelection.Items.Add("Recording " + (i + 1).ToString());
                }
                session.PopulateTreeView(this.trvSessionInfo, true, true, false);
                this.cboTrackSelection.SelectedIndex = 0;  // Initializes recording

                RecordingInitialize(session, 0);

                m_b_initializeSession = false;

                session.Changed = false;
                // Each call adds a handler to the session passed in.
                session.OnChanged += new EventHandler(session_OnChanged);

                if (session.SessionFile != null)
                {
                    FileInfo info = new FileInfo(session.SessionFile);
                    this.Text = m_caption + " - " + info.Name;
                }
                else
                {
                    this.Text = m_caption;
                }
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
                return false;
            }
            return true;
        }

        /// <summary>
        /// SessionClose
        /// </summary>
        /// <returns></returns>
        private bool SessionClose()
        {
            if ((m_state != PLAYER_STATE.IDLE) && m_playConfig.Session.Changed)
            {
                switch (this.m_trex.AskYesNoCancel("Save session ?", "The session has changed. Save the session before closing it ?", 400, 200))
                {
                    case DialogResult.Cancel:
                        return false;
                    case DialogResult.Yes:
                        if (!SessionSave())
                        {
                            return false;
                        }
                        break;
                }
            }

            #region Disable channel audio 'allow selection'
            
            pnlChannels.Visible = false;

            #endregion Disable channel audio 'allow selection'

            m_trex.m_timeLine.Stop();

            this.trvSessionInfo.Nodes.Clear();

            this.Text = m_caption;

            return RecordingDeInitialize();
        }

        #endregion SessionRoutine

        #region 'GUI' Routine

        /// <summary>
        /// Stacks the channel rows in pnlChannels from the top, each row its own height plus 5
        /// pixels below the previous visible one, and gives each visible row a mixer input. With
        /// selection allowed, unassigned rows inside the track count stay visible so they can be
        /// assigned; otherwise they are hidden.
        /// </summary>
        private void ArrangeChannels(bool b_allowSelection)
        {
            int y = 2;

            int ch;
            int cnt;
            int offsetY;

            try
            {
                // Moves to the panel's thread, since state changes can arrive from other threads.
                if (this.pnlChannels.InvokeRequired)
                {
                    this.pnlChannels.Invoke(new System.EventHandler(delegate { this.ArrangeChannels(b_allowSelection); }));
                    return;
                }

                ch = 1;
                cnt = 1;
                foreach (Channel channel in m_channelList)
                {
                    offsetY = channel.Height + 5;
                    channel.SetBounds(10, y, (pnlChannels.Width - 20), channel.Height);
                    channel.AllowSelection = b_allowSelection;
                    // For example, with 3 tracks, rows 4 to 10 are always hidden; a hidden row
                    // gets mixer input 0.
                    if ((ch > m_channels) || (ch > m_maxChannels) || (!b_allowSelection && channel.Number == 0))
                    {
                        channel.Visible = false;
                        channel.MixerInput = 0;
                    }
                    else
                    {
                        channel.Visible = true;
                        y += offsetY;
                        // A visible channel feeds the mixer input of its position (1, 2, 3 and so
                        // on), the input AudioMatrixInitialize links it to, also when channels
                        // before it are hidden.
                        channel.MixerInput = ch;
                        cnt += 1;
                    }
                    ch += 1;
                }
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        /// <summary>
        /// Assigns media 1 to n to the first n rows, where n is the lower of the track count and
        /// the configured maximum, marks the remaining rows unused, and lays them out for
        /// selection.
        /// </summary>
        private void InitializeChannels()
        {
            try
            {
                int max = (m_channels > m_maxChannels ? m_maxChannels : m_channels);
                for (int i = 0; i < max; i++)
                {
                    m_channelList[i].Initialize(m_playConfig.ChannelNameList, (i + 1), (i + 1));
                }
                for (int i = max; i < MAX_CHANNELS; i++)
                {
                    m_channelList[i].Number = 0;
                }
                this.ArrangeChannels(true);
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }
        #endregion 'GUI' Routine

        #region 'RecordingRoutine

        /// <summary>
        /// Loads one recording of a session: it resets the matrix configuration, points the play
        /// configuration and timeline at the recording, reads the channel limits, assigns rows, and
        /// sets the timeline range to the recording's length, starting at position 0.
        /// </summary>
        private bool RecordingInitialize(Session session, int recording)
        {
            SetCursor(true);
            try
            {
                RecordingDeInitialize();

                // playConfig is the centralised knowledge on what we are playing
                m_playConfig.Initialize(session, recording);

                m_trex.m_timeLine.MarkerList = m_playConfig.Recording.MarkerList;
                m_trex.m_timeLine.SplitList.Clear();

                // One channel per media entry of the recording.
                m_channels = m_playConfig.MediaList.Count; // n° tracks                
                m_playOffset = 0;

                m_maxChannels = m_trex.m_flexGUI.GetVariableIntValue("playbackMaximumChannels");
                m_trex.m_inputs = m_trex.m_flexGUI.GetVariableIntValue("inputCount");
                m_trex.m_channels = m_channels;

                InitializeChannels();

                pnlChannels.Visible = true;
                                
                // Cleared so playback does not stop at once before the matrix has been configured.
                this.ChannelsAreFinished = false;                

                SetTimeLabels();

                // Zoom as much as possible
                m_trex.m_timeLine.Zoom = int.MaxValue;
                m_trex.m_timeLine.Start(false);

                m_trex.UpdateGUI(this);
                SetCursor(false);
                return true;
            }
            catch (Exception exc)
            {
                this.m_trex.ExceptionError(exc);
            }
            SetCursor(false);
            return false;
        }

        /// <summary>
        /// Hides the channels and clears the playback matrix configuration; the matrix object
        /// itself is kept.
        /// </summary>
        private bool RecordingDeInitialize()
        {
            SetCursor(true);
            try
            {
                pnlChannels.Visible = false;
                this.AudioMatrixDeInitialize(m_trex.m_audioMatrix);
                SetCursor(false);
                return true;
            }
            catch (Exception exc)
            {
                this.m_trex.ExceptionError(exc);
            }
            SetCursor(false);
            return false;
        }

        #endregion 'RecordingRoutine

        #region Utility routines

        /// <summary>
        /// SetCursor
        /// </summary>
        /// <param name="b_wait"></param>
        private void SetCursor(bool b_wait)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new System.EventHandler(delegate { SetCursor(b_wait); }));
                }
                else
                {
                    this.Cursor = b_wait ? Cursors.WaitCursor : Cursors.Default;
                }
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        /// <summary>
        /// AudiomatrixCreate
        /// </summary>
        /// <returns></returns>
        private bool AudiomatrixCreate()
        {
            SetCursor(true);
            try
            {                
                // The previous matrix is deinitialized and disposed first, so only one playback
                // matrix exists.
                this.AudioMatrixDelete(m_trex.m_audioMatrix);
                m_trex.m_audioMatrix = null;

                int nFrequency = m_trex.m_flexGUI.GetVariableIntValue("playbackFrequency");

                int bufferTime = 32;
                int bufferSize = 256;

                m_trex.m_audioMatrix = new FlexPlugInAudioMatrix(this, null);

                // Sample rate comes from "playbackFrequency"; the buffer time and buffer size are
                // fixed.
                m_trex.m_audioMatrix.Init(bufferTime, nFrequency, 4, bufferSize, 1);

                m_trex.m_flexGUI.PlugInRegister(m_trex.m_audioMatrix, "audiomatrix", null, false);

                m_trex.m_audioMatrix.ApfBlockInterfaceAdd(1, m_trex.m_workingDir + "\\apfblockswin32.dll", "apf_ac_cnlrouter_01_getInterface");
                m_trex.m_audioMatrix.ApfBlockInterfaceAdd(2, m_trex.m_workingDir + "\\apfblockswin32.dll", "apf_ac_cnlrouter_02_getInterface");
                m_trex.m_audioMatrix.ApfBlockInterfaceAdd(3, m_trex.m_workingDir + "\\apfblockswin32.dll", "apf_ac_leveldetect_01_getInterface");
                m_trex.m_audioMatrix.ApfBlockInterfaceAdd(4, m_trex.m_workingDir + "\\apfblockswin32.dll", "apf_ac_volume_01_getInterface");
                m_trex.m_audioMatrix.ApfBlockInterfaceAdd(5, m_trex.m_workingDir + "\\apfblockswin32.dll", "apf_ac_mixer_05_getInterface");
                m_trex.m_audioMatrix.ApfBlockInterfaceAdd(6, m_trex.m_workingDir + "\\apfblockswin32.dll", "apf_ac_resampler_01_getInterface");
                m_trex.m_audioMatrix.ApfBlockInterfaceAdd(7, m_trex.m_workingDir + "\\apfblockswin32.dll", "apf_ac_wsola_01_getInterface");

                SetCursor(false);
                return true;
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
            SetCursor(false);
            return false;
        }

        /// <summary>
        /// AudioMatrixDelete
        /// </summary>
        /// <param name="audiomatrix"></param>
        /// <returns></returns>
        private bool AudioMatrixDelete(FlexPlugInAudioMatrix audiomatrix)
        {
            SetCursor(true);
            try
            {
                if (audiomatrix != null)
                {
                    audiomatrix.DeInit(false);
                    audiomatrix.Dispose();
                }
                SetCursor(false);
                return true;
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
            SetCursor(false);
            return false;
        }

        /// <summary>
        /// AudioMatrixInitialize
        /// </summary>
        /// <returns></returns>
        private bool AudioMatrixInitialize()
        {
            try
            {
                this.AudioMatrixDeInitialize(m_trex.m_audioMatrix);

                FlexPlugInAudioMatrix audioMatrix = m_trex.m_audioMatrix;
                string outputLine = "";
                string output = "";

                int channels = 0;
                int api;                

                // The configured output line string is split into device and output names; without
                // a device list the check is skipped and both stay empty.
                if ((m_trex.m_deviceList != null) && !m_trex.m_deviceList.DeFormatLine(false, m_trex.m_flexGUI.GetVariableStringValue("playbackOutputLine"), out outputLine, out output, out channels, out api))
                {
                    m_trex.ApplicationError("Error during audio initialization.", "An error occured during the initialization of the audio output line for channel monitoring. Please check the selected audio output line.");
                    return false;
                }

                // Output 101 takes link 301, the speed path in mono; output 102 takes link 401,
                // the direct path in stereo.
                string strOutputConfig =
                    "[outputadd idoutput=101 idlink=301 type=audio channels=1 device=\"" + outputLine +
                    "\" output=\"" + output +
                    "\" apitype=2 mindsbuffersize=8192 volume=50 priority=-1 /]" +
                    "[outputadd idoutput=102 idlink=401 type=audio channels=2 device=\"" + outputLine +
                    "\" output=\"" + output +
                    "\" apitype=2 mindsbuffersize=8192 volume=50 priority=-1 /]";

                string strInputConfig = null;

                audioMatrix.ApfDeSerializeConfiguration("[blockadd,101,5][blockadd,102,5]");
                audioMatrix.ApfDeSerializeConfiguration("[blockadd,201,5][blockadd,301,7]");
                audioMatrix.ApfDeSerializeConfiguration("[blockadd,401,2]");                
                audioMatrix.ApfBlockLinkAddWithBuffer(101, 101, 1, 201, 1, 1);
                audioMatrix.ApfBlockLinkAddWithBuffer(102, 102, 1, 201, 2, 1);

                int inputLinks = 0;

                // All flags are set to finished first and only active inputs are cleared below, so
                // unused entries never hold back the end-of-playback check.
                this.ChannelsAreFinished = true;

                for (int channel = 0; channel < m_maxChannels; channel++)
                {
                    if (m_channelList[channel].Number != 0)
                    {
                        // Row Number is the 1-based media index, so it selects media entry Number
                        // - 1, while the input id follows the row position.
                        strInputConfig +=
                            "[inputadd idinput=" + (channel + 1).ToString() + " idlink=" + (channel + 1).ToString() + " type=file channels=1 filename=\"" +
                            ((Media)m_playConfig.MediaList[m_channelList[channel].Number - 1]).FileName + "\" priority=0 /]";

                        // blankwhenEOS
                        strInputConfig += "[inputparamset idinput=" + (channel + 1).ToString() + " name=blankwhenEOS value=1/]";

                        audioMatrix.ApfDeSerializeConfiguration("[blockadd," + (channel + 1).ToString() + ",3]");

                        audioMatrix.ApfBlockLinkAddWithBuffer(channel + 1, 0, 0, channel + 1, 0, 1);
                        // Link ids start after the input link ids: with 3 tracks, row 0 uses links
                        // 4 and 5, row 1 uses 6 and 7, and row 2 uses 8 and 9.
                        audioMatrix.ApfBlockLinkAddWithBuffer(m_channels + 1 + 2 * channel, channel + 1, 0, 101, channel + 1, 1);
                        audioMatrix.ApfBlockLinkAddWithBuffer(m_channels + 1 + 2 * channel + 1, channel + 1, 0, 102, channel + 1, 1);

                        m_b_channelsAreFinished[channel] = false;
                        inputLinks++;

                    }
                }
                audioMatrix.ApfBlockLinkAddWithBuffer(201, 201, 0, 301, 0, 1);
                audioMatrix.ApfBlockLinkAddWithBuffer(301, 301, 0, 0, 0, 1);
                audioMatrix.ApfBlockLinkAddWithBuffer(103, 101, 2, 401, 1, 1);
                audioMatrix.ApfBlockLinkAddWithBuffer(104, 102, 2, 401, 2, 1);
                audioMatrix.ApfBlockLinkAddWithBuffer(401, 401, 0, 0, 0, 2);
                audioMatrix.IODeSerializeConfiguration(strInputConfig + strOutputConfig);

                audioMatrix.IOEnableBufferEvent(-1, "skip", false);
                audioMatrix.IOEnableBufferEvent(-1, "bufmin", false);
                audioMatrix.IOEnableBufferEvent(-1, "bufmax", false);
                audioMatrix.IOEnableBufferEvent(-1, "bufempty", false);
                audioMatrix.IOEnableBufferEvent(-1, "buffull", false);  

                // -- Set volume
                audioMatrix.ApfDeSerializeConfiguration("[blockparamset,301,mode,uniform][blockparamset,301,alpha,100]");
                audioMatrix.ApfDeSerializeConfiguration("[blockprocessmodeset,301,1]");
                // Applies the current master and channel volumes and the speed setting to the new
                // graph.
                this.OnVolumeChanged(null, null);
                this.SetWSOLA(this.chkSpeed.Checked, this.wheSpeed.Value);
                
                // Both mixers smooth amplitude changes with the value 500, so volume changes are
                // not abrupt.
                audioMatrix.ApfBlockSetParam(101, "ampsSmoothing", "500");
                audioMatrix.ApfBlockSetParam(102, "ampsSmoothing", "500");

                // When logging is enabled, the IO and block configurations are written to files
                // for inspection.
                if (m_trex.m_flexGUI.GetVariableBoolValue("loggingIO"))
                {
                    audioMatrix.IOSerializeToFile("trex_transcription_io.cfg");
                }
                if (m_trex.m_flexGUI.GetVariableBoolValue("loggingAPF"))
                {
                    audioMatrix.ApfSerializeToFile("trex_transcription_apf.cfg");
                }

                // A recording with no stored length takes it from input 1's total time, which is
                // in milliseconds and is truncated to whole seconds.
                if (m_playConfig.Recording.Duration.TotalSeconds == 0)
                {
                    m_playConfig.Recording.Duration = new TimeSpan(0, 0, audioMatrix.IOGetParamInt(1, "totaltime") / 1000);
                }
                return true;
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
            return false;
        }

        /// <summary>
        /// AudioMatrixDeInitialize
        /// </summary>
        /// <param name="audioMatrix"></param>
        /// <returns></returns>
        private bool AudioMatrixDeInitialize(FlexPlugInAudioMatrix audioMatrix)
        {
            try
            {
                if (audioMatrix != null)
                {
                    audioMatrix.ResetConfiguration(true, true);
                }
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
            return false;
        }

        /// <summary>
        /// Shows the markers panel and enables the markers menu only when the license includes
        /// metadata.
        /// </summary>
        private void SetGUI2License()
        {
            try
            {
                logger.Trace("Setting the GUI to match the license");

                this.pnlMarkers.Visible = m_trex.LicenseApplication.MetaData;
                this.markerToolStripMenuItem.Enabled = m_trex.LicenseApplication.MetaData;
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        /// <summary>
        /// Finishes startup once the window is visible: it restores volume and speed, applies the
        /// license, opens a session given on the command line, restores the splitter layout and
        /// loads the options and central settings.
        /// </summary>
        private void FrmTReXPlay_Shown(object sender, EventArgs e)
        {
            try
            {
                logger.Trace("Showing FrmTReXPlay");

                m_trex.m_frmInfo.Dissapear();

                this.wheVolume.Value = m_trex.m_flexGUI.GetVariableIntValue("playbackStereoOutVolume");
                this.wheSpeed.Value = m_trex.m_flexGUI.GetVariableIntValue("wsolaAlpha");
                this.chkSpeed.Checked = m_trex.m_flexGUI.GetVariableBoolValue("wsolaEnabled");

                // Runs after the license is known, which happens after the form is built.
                this.SetGUI2License();

                if (m_trex.LicenseApplication.DemoTranscription)
                {
                    m_trex.Notify("License information", m_trex.LicenseApplication.LicenseInfoTranscription, 400, 250);
                }

                // Open the session file given on the command line
                if ((m_args != null) && (m_args.Length > 0) && File.Exists(m_args[0]))
                {
                    // Opens the session directly and sets READY without going through SetState,
                    // which from IDLE would show an open dialog.
                    if (this.SessionUse(new Session(this, m_args[0], true)))
                    {
                        m_state = PLAYER_STATE.READY;
                        this.SetButtonState(m_state);
                    }
                }

                // Splitter orientation and distance come from saved settings; the orientation
                // buttons update them.
                m_trex.SwapSplitter(this.spcChannels,
                    m_trex.m_flexGUI.GetVariableStringValue("splitterOrientationMain"),
                    m_trex.m_flexGUI.GetVariableStringValue("splitterDistanceMain"));
                m_trex.SwapSplitter(this.spcSession,
                    m_trex.m_flexGUI.GetVariableStringValue("splitterOrientationAudioSession"),
                    m_trex.m_flexGUI.GetVariableStringValue("splitterDistanceAudioSession"));

                this.BringToFront();

                this.InitializeOptions();

                this.ReadCentralSettings("trex_centralsettings.xml");
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        /// <summary>
        /// Copies the central settings file from the configured location into the working folder
        /// when it exists there, then reads the local copy. If none can be read, an empty settings
        /// object is stored, so the marker dialogs use their forms without a country list.
        /// </summary>
        private void ReadCentralSettings(string centralsettingsFile)
        {
            logger.Trace("Read central settings file");

            try
            {
                string location = m_trex.m_flexGUI.GetVariableStringValue("locationCentralsettingsfile");
                CentralSettings centralSettings = new CentralSettings();
                XPathNodeIterator iterator = null;
                string sourceFile;

                // A backslash is added when the location lacks one; for example, "dir" gives
                // "dir\trex_centralsettings.xml".
                if (!string.IsNullOrEmpty(location) && !location.EndsWith("\\"))
                {
                    sourceFile = location + "\\" + centralsettingsFile;
                }
                else
                {
                    sourceFile = location + centralsettingsFile;
                }

                if (!string.IsNullOrEmpty(location))
                {
                    logger.Trace("Reading central settings file " + sourceFile);
                    if (File.Exists(sourceFile))
                    {
                        logger.Trace("Copy central settings file to local installation folder");
                        File.Copy(sourceFile, centralsettingsFile, true);
                    }
                    else
                    {
                        logger.Warn("Central settings file " + sourceFile + " does not exist!");
                    }
                }
                else
                {
                    logger.Info("Location of the central settings file was not specified");
                }

                if (File.Exists(centralsettingsFile))
                {
                    try
                    {
                        XmlReaderSettings settings = new XmlReaderSettings();
                        // DTDs are ignored and no resolver is set, so external references in the
                        // file are not fetched.
                        settings.DtdProcessing = DtdProcessing.Ignore;
                        settings.XmlResolver = null;

                        XPathDocument document;
                        using (XmlReader reader = XmlReader.Create(centralsettingsFile, settings))
                        {
                            document = new XPathDocument(reader);
                        }
                        XPathNavigator navigator = document.CreateNavigator();
                        // Only the first "trex" root element is read.
                        iterator = navigator.Select("trex");
                        if ((iterator != null) && iterator.MoveNext())
                        {
                            centralSettings.Read(iterator);
                        }
                    }
                    catch (Exception exc)
                    {
                        logger.ErrorException(exc.Message, exc);
                    }
                }

                m_trex.m_centralSettings = centralSettings;
            }
            catch (Exception exc)
            {
                logger.ErrorException(exc.Message, exc);
            }
        }

        /// <summary>
        /// Marks the title with an asterisk and enables both save commands once the session
        /// changes; without a session file the title shows "*.*".
        /// </summary>
        private void session_OnChanged(object sender, EventArgs e)
        {
            if ((m_playConfig != null) && (m_playConfig.Session != null))
            {
                if (File.Exists(m_playConfig.Session.SessionFile))
                {
                    FileInfo info = new FileInfo(m_playConfig.Session.SessionFile);
                    this.Text = m_caption + " - " + info.Name + "*";
                }
                else
                {
                    this.Text = m_caption + " - *.*";
                }
                this.saveSessionToolStripMenuItem.Enabled = true;
                this.saveSessionAsToolStripMenuItem.Enabled = true;
            }
        }
        #endregion Utility routines

        /// <summary>
        /// Before asking for PLAY from a state other than PLAY, it steps back by the
        /// rewind-on-resume seconds, for example from 12500 ms with a 3-second step to 9 s. While
        /// playing, the same click pauses.
        /// </summary>
        private void btnPlayStart_Click(object sender, EventArgs e)
        {
            try
            {
                logger.Info("User requested to start the recording by pressing the button");

                // Rewind x amount of seconds when resuming to allow the transcriptionist some time
                if ((m_rewindOnResume > 0) && (m_playOffset > 0) && (m_state != PLAYER_STATE.PLAY))
                {
                    this.AudiomatrixSetOffset((m_playOffset - m_rewindOnResume * 1000) / 1000);
                }
                this.SetState(PLAYER_STATE.PLAY);
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        private void btnPlayPause_Click(object sender, EventArgs e)
        {
            try
            {
                logger.Info("User requested to pause the recording by pressing the button");

                this.SetState(PLAYER_STATE.PAUSE);
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        private void btnPlayStop_Click(object sender, EventArgs e)
        {
            try
            {
                logger.Info("Usr requested to stop the recording by pressing the button");

                this.SetState(PLAYER_STATE.READY);
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        /// <summary>
        /// ChannelMix
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="volumeLeft"></param>
        /// <param name="volumeRight"></param>
        private void ChannelMix(int channel, int volumeLeft, int volumeRight)
        {
            int volumeLevel = this.wheVolume.Value;
            try
            {
                logger.Trace("Mixing channel " + channel + ": volume left: " + volumeLeft + "; volume right: " + volumeRight);

                // Change volumes            
                volumeLeft = volumeLeft * volumeLevel / 100;
                volumeRight = volumeRight * volumeLevel / 100;

                // Without a matrix there is nothing to send to, so scaled values are only
                // computed.
                if ((m_state == PLAYER_STATE.IDLE) || (m_trex.m_audioMatrix == null))
                {
                    return;
                }

                // Mixer 101 takes the left volume and mixer 102 the right volume, each set for
                // both mixer outputs of that input.
                m_trex.m_audioMatrix.ApfBlockSetParam(101, "ampTarget", channel + " 1 " + volumeLeft);
                m_trex.m_audioMatrix.ApfBlockSetParam(101, "ampTarget", channel + " 2 " + volumeLeft);
                m_trex.m_audioMatrix.ApfBlockSetParam(102, "ampTarget", channel + " 1 " + volumeRight);
                m_trex.m_audioMatrix.ApfBlockSetParam(102, "ampTarget", channel + " 2 " + volumeRight);
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        /// <summary>
        /// Applies the stored volumes of every used row through its mixer input.
        /// </summary>
        private void ChannelMixAll()
        {
            try
            {
                logger.Trace("Mixing all channels");
                for (int i = 0; i < m_maxChannels; i++)
                {
                    if (m_channelList[i].Number != 0)
                    {
                        this.ChannelMix(m_channelList[i].MixerInput, m_channelList[i].VolumeLeft, m_channelList[i].VolumeRight);
                    }
                }
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        #region Utility routine

        /// <summary>
        /// Sets the timeline range from midnight today to midnight plus the recording's length,
        /// turns on offset-based marker display, and sets the offset bar range and both time
        /// labels.
        /// </summary>
        private void SetTimeLabels()
        {
            try
            {
                DateTime t = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);

                m_trex.m_timeLine.Minimum = t;
                m_trex.m_timeLine.Maximum = t + m_playConfig.Recording.Duration;
                m_trex.m_timeLine.UseMarkerOffset = true;
                m_trex.m_timeLine.ShowMarkerTime = false;
                m_trex.m_timeLine.ShowMarkerTimeOffset = true;
                m_trex.m_timeLine.ShowMarkerInfo = false;
                m_trex.m_timeLine.ShowMarkerType = true;

                m_trex.m_timeLine.ShowOffset = true;
                m_trex.m_timeLine.ShowCurrentMarker = true;

                // Update offset bar
                this.ofcOffset.Range = (int)(m_playConfig.Recording.Duration.TotalMilliseconds);

                this.lblTimestampDuration.Text = this.m_trex.GetTimeSpanString((int)(m_playConfig.Recording.Duration.TotalMilliseconds));
                this.lblTimestampOffset.Text = m_trex.GetTimeSpanString(0);

                this.Update();
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        /// <summary>
        /// Adds a user marker at the current time minus the configured subtract time; TReX builds
        /// both the time and the offset.
        /// </summary>
        private void AddUserMarker()
        {
            try
            {
                logger.Trace("Adding user marker");

                m_trex.AddUserMarker(m_trex.GetTime(m_trex.m_markerSubstractTime), m_trex.GetTimeOffset(m_trex.m_markerSubstractTime));
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }
        #endregion Utility routine

        #region Events

        /// <summary>
        /// Space adds a user marker from anywhere in the form, since KeyPreview is on.
        /// </summary>
        private void FrmTReXPlay_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keys.Space == e.KeyCode)
            {
                logger.Info("User requested to add a user marker by pressing the space bar");
                this.AddUserMarker();
            }
        }

        /// <summary>
        /// While held, fast-forward turns the speed block on at 300, three times normal speed,
        /// overriding the speed wheel.
        /// </summary>
        private void btnPlayFFWD_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                if (!m_b_audioMatrixIsReady)
                {
                    return;
                }

                SetWSOLA(true, 300);
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        /// <summary>
        /// Releasing returns to the speed chosen on the wheel and checkbox.
        /// </summary>
        private void btnPlayFFWD_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                if (!m_b_audioMatrixIsReady)
                {
                    return;
                }
                SetWSOLA(this.chkSpeed.Checked, this.wheSpeed.Value);
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        /// <summary>
        /// Config
        /// </summary>
        /// <param name="category"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="caption"></param>
        /// <param name="b_restartAudio"></param>
        /// <returns></returns>
        private bool Config(string category, int width, int height, string caption, bool b_restartAudio)
        {
            try
            {
                if (!m_trex.Prompt4Password("interfacePassword", 400, 250))
                {
                    return false;
                }

                FlexGUI.FormFlexConfig frmConfig = new FlexGUI.FormFlexConfig(m_trex.m_flexGUI,
                    "T-ReX configuration - " + caption, category,
                    m_trex.m_backcolorForms, m_trex.m_backcolorPanels, m_trex.m_backcolorControls, m_trex.m_forecolor,
                    width, height, 200, this.btnDummy);
                frmConfig.ShowDialog();

                if (frmConfig.OK)
                {
                    // The dialog's values are copied into the live variables before saving, so
                    // later reads see them.
                    m_trex.m_flexGUI.FlexVariableList.ApplyConfigValues2VariableValues();
                    m_trex.m_flexGUI.UserConfigSave();

                    if ("interface" == category)
                    {
                        logger.Trace("Configuring interface");
                        m_trex.UpdateGUI(this);

                        tipMain.BackColor = m_trex.m_backcolorPanels;
                        tipMain.ForeColor = m_trex.m_forecolor;
                    }

                    if ("markers" == category)
                    {
                        logger.Trace("Configuring markers");
                        m_trex.UpdateTimelineAppearance();
                        this.ShowTimeLineParameters();
                    }
                    
                    if ("playback-shortcutkeys" == category)
                    {
                        logger.Trace("Configuring shortcut keys");
                        this.InitializeShortcutKeys();
                    }

                    if ("playback-pedal" == category)
                    {
                        logger.Trace("Configuring pedal");
                        this.InitializePedal();
                    }

                    if ("options" == category)
                    {
                        logger.Trace("Configuring options");
                        this.InitializeOptions();
                    }

                    if ("playback-audio" == category)
                    {                        
                        logger.Trace("Configuring audio");
                        // A new maximum channel count reassigns and relays the rows at once.
                        m_maxChannels = m_trex.m_flexGUI.GetVariableIntValue("playbackMaximumChannels");
                        InitializeChannels();                        
                    }
                    return true;
                }
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
            return false;
        }

        /// <summary>
        /// The zoom, split and mode buttons are useful only on a horizontal timeline, so they are
        /// hidden for any other view mode.
        /// </summary>
        private void ShowTimeLineParameters()
        {
            if (m_trex.m_timeLine.ViewMode == VIEW_MODE.HORIZONTAL)
            {
                this.btnTimeLineZoomIn.Visible = true;
                this.btnTimeLineZoomOut.Visible = true;
                this.btnTimeLineZoomAll.Visible = true;
                this.btnTimeSplitMarkers.Visible = true;
                this.btnTimeSplitInterval.Visible = true;
                this.btnTimeSplitCount.Visible = true;
                this.btnTimeLineOffset.Visible = true;
                this.btnTimeLineSelection.Visible = true;
            }
            else
            {
                this.btnTimeLineZoomIn.Visible = false;
                this.btnTimeLineZoomOut.Visible = false;
                this.btnTimeLineZoomAll.Visible = false;
                this.btnTimeSplitMarkers.Visible = false;
                this.btnTimeSplitInterval.Visible = false;
                this.btnTimeSplitCount.Visible = false;
                this.btnTimeLineOffset.Visible = false;
                this.btnTimeLineSelection.Visible = false;
            }
        }

        // Help
        private void aboutToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            try
            {
                // A new info form replaces the stored one each time About is opened.
                m_trex.m_frmInfo = new FrmInfo(this, "Transcription");
                m_trex.m_frmInfo.ShowDialog();
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        private void licenseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            m_trex.Notify("License information", m_trex.LicenseApplication.LicenseInfoTranscription, 400, 250);
        }

        private void markersFilteringToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {                
                FrmMarkerFilter frmMarkerFilter = new FrmMarkerFilter(m_trex);

                m_trex.SetGUIColors(frmMarkerFilter);

                if (DialogResult.OK == frmMarkerFilter.ShowDialog())
                {
                    // Saved to the same file ResetForm reads, so the filter carries over to the
                    // next start.
                    m_trex.m_markerFilterList.Save("trex_marker_filter_transcription.xml");
                    m_trex.m_timeLine.MarkerFilterList = m_trex.m_markerFilterList;
                }
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        /// <summary>
        /// Rewind to the beginning of the recording
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPlayRewind_Click(object sender, EventArgs e)
        {
            logger.Info("User requested to rewind to the beginning of the recording by pressing the rewind button");

            // Position 0; ignored while splitting.
            this.AudiomatrixSetOffset(0);
        }

        /// <summary>
        /// Loads the chosen recording unless SessionUse is filling the list.
        /// </summary>
        private void cboTrackSelection_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!this.m_b_initializeSession)
            {
                this.RecordingInitialize(m_playConfig.Session, this.cboTrackSelection.SelectedIndex);
            }
        }

        // Rewind 5 seconds
        private void btnPlayFBCK_Click(object sender, EventArgs e)
        {
            logger.Info("User requested to rewind 5 seconds by pressing the button");

            // Back 5 seconds in whole seconds: 7300 ms gives 2300 / 1000 = 2 s; below zero it
            // clamps to 0.
            this.AudiomatrixSetOffset((m_playOffset - 5000) / 1000);
        }

        /// <summary>
        /// SetTimeLineUserMode
        /// </summary>
        private void SetTimeLineUserMode()
        {
            this.btnTimeLineOffset.State = (m_trex.m_timeLine.UserMode == ralririx.src.USER_MODE.OFFSET ? GLOW_STATE.CHECKED : GLOW_STATE.IDLE);
            this.btnTimeLineSelection.State = (m_trex.m_timeLine.UserMode == ralririx.src.USER_MODE.SELECTION ? GLOW_STATE.CHECKED : GLOW_STATE.IDLE);
        }

        private void btnTimeLineOffset_Click(object sender, EventArgs e)
        {
            m_trex.m_timeLine.UserMode = USER_MODE.OFFSET;
            this.SetTimeLineUserMode();
        }

        private void btnTimeLineSelection_Click(object sender, EventArgs e)
        {
            m_trex.m_timeLine.UserMode = USER_MODE.SELECTION;
            this.SetTimeLineUserMode();
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Builds and starts a second matrix that copies each track to a split file and also mixes
        /// all tracks into one mixdown file. Each track needs exactly one media file. For example,
        /// with two tracks the inputs are 1 and 2, the outputs 51 and 52, and the mixer links 151
        /// and 152.
        /// </summary>
        private bool SplitRecordingMedia()
        {
            string strCommand;
            Media media;
            int id = 1;
            int outputIdx = 51;

            try
            {
                logger.Trace("Preparing to split the recording media");

                strCommand = null;

                m_audioMatrixSplit = new FlexPlugInAudioMatrix(this, null);
                // This matrix uses its own buffer, rate and size settings and only a level
                // detector and a mixer.
                m_audioMatrixSplit.Init(2, 44100, 4, 512, 1);
                m_audioMatrixSplit.ApfBlockInterfaceAdd(1, m_trex.m_workingDir + "\\apfblockswin32.dll", "apf_ac_leveldetect_01_getInterface");
                m_audioMatrixSplit.ApfBlockInterfaceAdd(2, m_trex.m_workingDir + "\\apfblockswin32.dll", "apf_ac_mixer_05_getInterface");
                m_audioMatrixSplit.ApfDeSerializeConfiguration("[blockadd,100,2]");
                // As in playback, all end flags are set first and only the split inputs are
                // cleared, so the split stops when every track has ended.
                this.ChannelsAreFinished = true;
                int channels = 0;

                foreach (Track track in m_playConfig.Recording.TrackList)
                {
                    if (track.MediaList.Count != 1)
                    {
                        return false;
                    }
                    media = (Media)track.MediaList[0];

                    logger.Trace("Preparing the splitting of track " + media.FileName);

                    strCommand = strCommand + "[inputadd idinput=\"" + id.ToString() +
                        "\" idlink=\"" + id.ToString() +
                        "\" type=\"file\" channels=\"1\" filename=\"" + media.FileName + "\" priority=\"1\" /]";
                    // Each input reports its position every 500, keeping the timeline and split
                    // boundaries updated.
                    strCommand += "[inputparamset idinput=" + id.ToString() + " name=offsetrefresh value=500/]";
                    strCommand = strCommand + "[outputadd idoutput=\"" + outputIdx.ToString() +
                        "\" idlink=\"" + outputIdx.ToString() +
                        "\" type=\"file\" channels=\"1\" filename=\"" + Recording.SplitFileName(media.FileName, 0) + "\" priority=\"1\" /]";
                    m_audioMatrixSplit.ApfDeSerializeConfiguration("[blockadd," + id.ToString() + ",1]");
                    m_audioMatrixSplit.ApfBlockLinkAddWithBuffer(id, 0, 0, id, 0, 1);
                    m_audioMatrixSplit.ApfBlockLinkAddWithBuffer(outputIdx, id, 0, 0, 0, 1);
                    m_audioMatrixSplit.ApfBlockLinkAddWithBuffer(100 + outputIdx, id, 0, 100, id, 1);
                    id += 1;
                    outputIdx += 1;
                    m_b_channelsAreFinished[channels] = false;
                    channels++;                    
                }

                m_audioMatrixSplit.ApfBlockLinkAddWithBuffer(100, 100, 0, 0, 0, 1);
                strCommand += "[outputadd idoutput=\"100\" idlink=\"100\" type=\"file\" channels=\"1\" filename=\"split.mixdown.mp3\" priority=\"1\" /]";

                m_audioMatrixSplit.IODeSerializeConfiguration(strCommand);
                m_audioMatrixSplit.IOSerializeToFile("trex_transcription_split_io.cfg");
                m_audioMatrixSplit.ApfSerializeToFile("trex_transcription_split_apf.cfg");

                m_audioMatrixSplit.IOEnableBufferEvent(-1, "skip", false);
                m_audioMatrixSplit.IOEnableBufferEvent(-1, "bufmin", false);
                m_audioMatrixSplit.IOEnableBufferEvent(-1, "bufmax", false);
                m_audioMatrixSplit.IOEnableBufferEvent(-1, "bufempty", false);
                m_audioMatrixSplit.IOEnableBufferEvent(-1, "buffull", false);                                
                
                // The split starts at the beginning of the recording.
                SetOffset(0);

                logger.Trace("Splitting audiomatrix");

                m_audioMatrixSplit.Start();
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Previews the split by dividing the recording into new recordings on the current split
        /// list, shows their contents for confirmation, and then starts the media split. The wait
        /// cursor stays on until StopSplitting.
        /// </summary>
        private bool StartSplitting()
        {
            try
            {
                logger.Trace("Start splitting");

                Recording recording;
                SessionItemList recordingList = new SessionItemList(this);
                string strActions = null;
                int id = 1;

                // The preview list is thrown away; StopSplitting computes the same division again
                // when it applies it.
                if (!this.m_playConfig.Recording.SplitBySplitList(m_trex.m_timeLine.SplitList, recordingList))
                {
                    m_trex.ApplicationError("Error during recording split", "An error occured while splitting the recording into separate recordings, the original recording is untouched.");
                    return false;
                }

                // Do the actual splitting
                strActions = null;
                foreach (SessionItem item in recordingList)
                {
                    recording = (Recording)item;
                    strActions += "Recording " + id.ToString() + "\r\n\r\n";
                    strActions += recording.Serialize(true, true);
                    id += 1;
                }
                if (DialogResult.No == m_trex.AskYesNo("Split the current recording into separate recordings ?",
                    "This will split the current recording into separate recordings !\r\nThis operation can't be undone ! Are you sure ?" + "\r\n\r\n" + strActions,
                    800, 600))
                {
                    return false;
                }

                if (!SplitRecordingMedia())
                {
                    m_trex.ApplicationError("Error during recording split", "An error occured while splitting the media files into separate media files, the original recording is untouched.");
                    return false;
                }
                SetCursor(true);
                return true;
                
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
            return false;
        }

        /// <summary>
        /// Ends the split: it stops and disposes the split matrix, replaces the recording in the
        /// session with the new recordings, and asks where to save the session, reloading it after
        /// saving.
        /// </summary>
        private void StopSplitting()
        {
            try
            {
                logger.Trace("Stop splitting");

                if (m_audioMatrixSplit != null)
                {
                    m_audioMatrixSplit.Stop();
                    this.AudioMatrixDeInitialize(m_audioMatrixSplit);
                    this.AudioMatrixDelete(m_audioMatrixSplit);
                }

                SessionItemList recordings = new SessionItemList(this);
                // Uses the split list as it is when splitting ends.
                if (m_playConfig.Recording.SplitBySplitList(m_trex.m_timeLine.SplitList, recordings))
                {                    
                    m_playConfig.Session.RecordingList.Replace(m_playConfig.Recording, recordings);
                    this.SessionSaveAs(true);
                }
                else
                {
                    m_trex.ApplicationError("Error during splitting the recording", "An error occured while splitting the current recording. The error will not affect the current session.");
                }
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }

            SetCursor(false);
        }
        private void btnTimeLineZoomIn_MouseDown(object sender, MouseEventArgs e)
        {
            logger.Info("User requested to zoom in on the timeline by pressing the button");

            m_trex.m_timeLine.ZoomIn();
        }

        private void btnTimeLineZoomOut_MouseDown(object sender, MouseEventArgs e)
        {
            logger.Info("User requested to zoom out on the timeline by pressing the button");

            m_trex.m_timeLine.ZoomOut();
        }

        private void btnTimeLineZoomAll_MouseDown(object sender, MouseEventArgs e)
        {
            logger.Info("User requested to zoom all on the timeline by pressing the button");

            m_trex.m_timeLine.ZoomAll();
        }

        private void btnTimeSplitMarkers_Click(object sender, EventArgs e)
        {
            logger.Info("User requested to split the session by the split markers by pressing the button");
            m_trex.m_timeLine.SplitByMarkers();
        }

        private void btnTimeSplitInterval_Click(object sender, EventArgs e)
        {
            try
            {
                logger.Info("User requested to split the session by interval");

                string strResult;

                // Asks for a whole number of minutes, default 60; text that does not parse is
                // rejected.
                if (DialogResult.OK == m_trex.Ask4Input("Give input", "Give the interval in minutes", "The current recording will be split into several recordings, based on a time interval. Give the time interval in minutes.", false, "60", out strResult, 400, 250, false, null))
                {
                    int interval;

                    if (!Int32.TryParse(strResult, out interval))
                    {
                        m_trex.ApplicationError("Invalid interval", "Invalid interval ! The interval has to be a number of minutes");
                        return;
                    }

                    logger.Trace("Splitting the session by interval: " + interval + " minutes");

                    m_trex.m_timeLine.SplitByMinutes(interval);
                }
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        private void btnTimeSplitCount_Click(object sender, EventArgs e)
        {
            try
            {
                string strResult;

                // Asks for a whole number of splits, default 2, and places them through the
                // timeline.
                if (DialogResult.OK == m_trex.Ask4Input("Give input", "Give the interval in number of spits", "The current recording will be split into several recordings, based on a number of splits. Give the number of splits.", false, "2", out strResult, 400, 250, false, null))
                {
                    int interval;

                    if (!Int32.TryParse(strResult, out interval))
                    {
                        m_trex.ApplicationError("Invalid number of splits", "Invalid number of splits !");
                        return;
                    }
                    
                    m_trex.m_timeLine.SplitByCount(interval);
                }
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        private void saveSessionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                logger.Info("User requested to save the session by clicking on the menu item");

                this.SessionSave();
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        private void saveSessionAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                logger.Info("User requested to save the session by clicking on the menu item 'save as'");

                this.SessionSaveAs(false);
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        /// <summary>
        /// Splitting needs a horizontal timeline and at least one split on it; only then is SPLIT
        /// requested.
        /// </summary>
        private void btnRecordingSplit_Click(object sender, EventArgs e)
        {
            try
            {
                logger.Info("User requested to split the recording by pressing on the split button");

                if (m_trex.m_timeLine.ViewMode != VIEW_MODE.HORIZONTAL)
                {
                    logger.Warn("Splitting a recording is not allowed when the markers timeline is not in horizontal view mode");
                    m_trex.ApplicationError("Can't split the session", "Splitting is only possible when the markers timeline is set to horizontal view mode.");
                    return;
                }

                if ((m_trex.m_timeLine.SplitList == null) || (m_trex.m_timeLine.SplitList.Count <= 0))
                {
                    logger.Warn("Splitting a recording is not allowed when there are no split markers on the timeline");
                    m_trex.ApplicationError("Can't split the session", "Please prepare the split by setting split markers on the timeline.");
                    return;
                }

                this.SetState(PLAYER_STATE.SPLIT);
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        private void btnSessionExport_Click(object sender, EventArgs e)
        {
            try
            {
                logger.Info("User requested to export the session by pressing the export button");

                m_trex.ExportSession(m_playConfig.Session);
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        /// <summary>
        /// Saves to the known session file, or asks for a file name when there is none. Returns the
        /// save result.
        /// </summary>
        private bool SessionSave()
        {
            try
            {
                if (m_playConfig.Session.SessionFile != null)
                {
                    logger.Trace("Saving session " + m_playConfig.Session.SessionFile);
                    this.Text = m_caption + " - " + m_playConfig.Session.SessionFile;
                    return m_playConfig.Session.Save();
                }

                return this.SessionSaveAs(false);
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
            return false;
        }

        /// <summary>
        /// Asks for a file name, saves, updates the title and optionally reloads the session.
        /// Called from another thread, it queues itself with BeginInvoke and returns false at once.
        /// </summary>
        private bool SessionSaveAs(bool b_reload)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new System.EventHandler(delegate { this.SessionSaveAs(b_reload); }));
                }
                else
                {
                    #region Save session dialog

                    dlgSaveAs.Title = "Save session as ...";
                    dlgSaveAs.FileName = m_playConfig.Session.SessionFile;
                    dlgSaveAs.Filter = "TReX session files (*.txs)|*.txs|All files (*.*)|*.*";
                    dlgSaveAs.DefaultExt = ".txs";
                    dlgSaveAs.OverwritePrompt = true;
                    dlgSaveAs.RestoreDirectory = true;

                    logger.Trace("Saving session as: prompt user for filename");

                    if (DialogResult.OK == dlgSaveAs.ShowDialog(this))
                    {
                        m_playConfig.Session.SessionFile = dlgSaveAs.FileName;

                        logger.Trace("User chose to save session as " + m_playConfig.Session.SessionFile + " ; Saving");

                        m_playConfig.Session.Save();

                        this.Text = m_caption + " - " + m_playConfig.Session.SessionFile;

                        if (b_reload)
                        {
                            // Reloading after a split rebuilds the recording list and the
                            // selector.
                            this.SessionUse(m_playConfig.Session);
                        }
                        return true;
                    }

                    #endregion Save session dialog                    
                }
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
            return false;
        }

        /// <summary>
        /// Copies the channel sliders, master volume, speed and speed switch back into the
        /// configuration before it is saved on exit.
        /// </summary>
        private void UpdateUserConfig()
        {
            try
            {
                Slider slider;
                foreach (Control control in this.pnlChannels.Controls)
                {
                    if (control is Slider)
                    {
                        slider = (Slider)control;
                        m_trex.m_flexGUI.SetVariable(slider.VariableName, slider.Value.ToString(), true, true);
                    }
                }

                m_trex.m_flexGUI.SetVariable("playbackStereoOutVolume", wheVolume.Value.ToString(), false, true);
                m_trex.m_flexGUI.SetVariable("wsolaAlpha", wheSpeed.Value.ToString(), false, true);
                m_trex.m_flexGUI.SetVariable("wsolaEnabled", (chkSpeed.Checked ? "true" : "false"), true, true);

                m_trex.m_flexGUI.FlexVariableList.ApplyVariableValues2ConfigValues();

            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }
        /// <summary>
        /// Asks to save a changed open session, or otherwise asks for confirmation, then hides the
        /// window, releases the keyboard hook, silences error notices and saves the user
        /// configuration. Cancel or a failed save keeps the window open.
        /// </summary>
        private void FrmTReXPlay_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                logger.Trace("Closing down TReX Transcription");

                if ((m_state != PLAYER_STATE.IDLE) && (m_playConfig != null) && (m_playConfig.Session != null) && (m_playConfig.Session.Changed))
                {
                    switch (this.m_trex.AskYesNoCancel("Exit T-ReX ?", "The session has changed. Save the session before exiting ?", 300, 200))
                    {
                        case DialogResult.Cancel:
                            logger.Info("User requested to cancel the shutdown of TReX Transcription");
                            e.Cancel = true;
                            return;
                        case DialogResult.Yes:
                            if (!SessionSave())
                            {
                                logger.Info("TReX Transcription shutdown cancelled due to the session could not be saved");
                                e.Cancel = true;
                            }
                            break;
                    }
                }
                else if (DialogResult.Yes != m_trex.AskYesNo("Exit T-ReX ?", "Are you sure ?", 200, 180))
                {
                    logger.Info("User requested to cancel the shutdown of TReX Transcription");
                    e.Cancel = true;
                    return;
                }

                // After this point the form is closing, so errors are no longer shown.
                this.Hide();

                m_keyBoardHook.UnHook();

                m_trex.m_b_closing = true;
                m_trex.NotifyErrors = false;

                UpdateUserConfig();

                m_trex.m_flexGUI.UserConfigSave();
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        private void addToolStripMenuItem_Click(object sender, EventArgs e)
        {
            logger.Info("User requested to add a user marker by pressing on the menu item");

            this.AddUserMarker();
        }

        private void substractTimestampSecondsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            m_trex.SetSubstractTimestampSeconds();
        }

        private void interfaceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            logger.Info("User requested to change the interface configuration by pressing the menu item");
            this.Config("interface", 700, 700, "General", false);
        }

        private void timelineAppearanceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            logger.Info("User requested to change the timeline appearance by pressing the menu item");

            this.Config("markers", 500, 500, "Marker timeline appearance", true);
        }

        private void shortcutKeysToolStripMenuItem_Click(object sender, EventArgs e)
        {
            logger.Info("User requested to change the shortcut keys configuration by pressing the menu item");
            this.Config("playback-shortcutkeys", 400, 700, "Shortcut keys", false);
        }

        private void pedalToolStripMenuItem_Click(object sender, EventArgs e)
        {
            logger.Info("User requested to change the pedal configuration by pressing the menu item");
            this.Config("playback-pedal", 400, 700, "Pedal", false);
        }

        public void Error(Exception exc)
        {
            m_trex.ExceptionError(exc);
        }

        public void Error(String err, String info)
        {
            m_trex.ApplicationError(err, info);
        }

        #endregion Utility routine

        #region Event Handlers

        /// <summary>
        /// Switches speed processing: when enabled, output 101 takes the speed path and output 102
        /// is set to link 0; when disabled, the reverse. At 100 or when disabled, the speed block
        /// runs in process mode 1; otherwise it runs in mode 0 with alpha set to the value.
        /// </summary>
        private void SetWSOLA(bool b_enabled, int value)
        {
            try
            {
                // In IDLE there is no matrix to change.
                if (m_state == PLAYER_STATE.IDLE)
                {
                    return;
                }
                if (b_enabled)
                {
                    m_trex.m_audioMatrix.IODeSerializeConfiguration("[outputparamset idoutput=101 name=idlink value=301/]");
                    m_trex.m_audioMatrix.IODeSerializeConfiguration("[outputparamset idoutput=102 name=idlink value=0/]");
                }
                else
                {
                    m_trex.m_audioMatrix.IODeSerializeConfiguration("[outputparamset idoutput=101 name=idlink value=0/]");
                    m_trex.m_audioMatrix.IODeSerializeConfiguration("[outputparamset idoutput=102 name=idlink value=401/]");
                }
                if (!b_enabled || (value == 100))
                {
                    m_trex.m_audioMatrix.ApfBlockSetProcessMode(301, 1);
                }
                else
                {
                    m_trex.m_audioMatrix.ApfBlockSetProcessMode(301, 0);
                    m_trex.m_audioMatrix.ApfDeSerializeConfiguration("[blockparamset,301,alpha," + value + "]");                    
                }
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        /// <summary>
        /// Any change to the speed wheel reapplies the checkbox and the wheel together.
        /// </summary>
        public void OnSpeedChanged(object sender, EventArgs e)
        {
            try
            {
                SetWSOLA(this.chkSpeed.Checked, this.wheSpeed.Value);
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        /// <summary>
        /// The value is only logged; the mix reads the wheel directly when it recomputes all
        /// channels.
        /// </summary>
        public void SetVolume(int value)
        {
            try
            {
                logger.Trace("Setting volume to " + value);

                this.ChannelMixAll();
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        public void OnVolumeChanged(object sender, EventArgs e)
        {
            try
            {
                this.SetVolume(this.wheVolume.Value);                
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        #endregion Event Handlers

        /// <summary>
        /// Flips the main splitter with a distance of 50 and saves the new orientation.
        /// </summary>
        private void btnOrientationMain_MouseClick(object sender, MouseEventArgs e)
        {
            this.m_trex.SwapSplitter(this.spcChannels, null, "50");
            this.m_trex.m_flexGUI.SetVariable("splitterOrientationMain", (this.spcChannels.Orientation == Orientation.Horizontal ? "horizontal" : "vertical"), false, true);
        }

        private void btnOrientationSession_MouseClick(object sender, MouseEventArgs e)
        {
            this.m_trex.SwapSplitter(this.spcSession, null, "50");
            this.m_trex.m_flexGUI.SetVariable("splitterOrientationAudioSession", (this.spcSession.Orientation == Orientation.Horizontal ? "horizontal" : "vertical"), false, true);
        }

        /// <summary>
        /// Shared by both open menu items; the sender decides between the overview dialog and the
        /// file dialog.
        /// </summary>
        private void openFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                this.m_openMode = (sender == this.fromSessionOverviewToolStripMenuItem ?
                    OPEN_MODE.SESSION_FROM_OVERVIEW :
                    OPEN_MODE.SESSION_FROM_FILE);
                SetState(PLAYER_STATE.READY);
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        private void fromAudioFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                this.m_openMode = OPEN_MODE.AUDIO_FILE;
                this.SetState(PLAYER_STATE.READY);
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }

        private void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.SetState(PLAYER_STATE.IDLE);
        }

        /// <summary>
        /// Offset bar positions arrive in milliseconds and are turned into whole seconds.
        /// </summary>
        public void OffsetChanged(int offset)
        {
            this.AudiomatrixSetOffset(offset / 1000);
        }

        private void chkSpeed_CheckedChanged(object sender, EventArgs e)
        {
            this.SetWSOLA(this.chkSpeed.Checked, this.wheSpeed.Value);
        }

        /// <summary>
        /// A row's volume change is sent to its mixer input; an unused row has input 0.
        /// </summary>
        public void OnChannelVolumeChanged(object sender, EventArgs e)
        {
            Channel channel = (Channel)sender;
            this.ChannelMix(channel.MixerInput, channel.VolumeLeft, channel.VolumeRight);

            logger.Info("Channel " + channel.MixerInput + " volume changed; left: " + channel.VolumeLeft + ", right: " + channel.VolumeRight);
        }

        /// <summary>
        /// Audio settings are enabled only in IDLE and READY, and saving them renumbers the channel
        /// rows.
        /// </summary>
        private void audioToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Config("playback-audio", 700, 200, "Audio settings", false);
        }

        private void browseLicenseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            m_trex.LicenseApplication.BrowseForLicenseFile(true);
        }

        private void optionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Config("options", 500, 200, "Options", false);
        }
    }
}
