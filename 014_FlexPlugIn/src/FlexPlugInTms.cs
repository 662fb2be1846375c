using System;
using System.Collections;
using System.Windows.Forms;
using System.Threading;
using System.ComponentModel;
using FlexPlugIn;
using FlexInterop;

namespace FlexPlugIn
{
    /// <summary>
    /// The Flex plugin base class (a specialization of it) for TMS devices.
    /// It includes the following interfaces :
    /// - Constants that are device independent
    /// - Events
    /// - Functions that are device dependant, with a default implementation
    /// - Functions that are device independant, with a default implementation
    /// </summary>
    public class FlexPlugInTms : FlexPlugInBase
    {
        //Do not change the lenth for the next constant. 
        public const int MAX_MICS = 4048;

        /// <summary>
        /// Each voting frame covers 100 microphones, so 41 frames give 4100 slots. Only 4048
        /// microphones exist, so frame 40 stops after microphones 4001 to 4048.
        /// </summary>
        public const int VOTING_FRAMES = 41;
        public const int VOTING_MICS_PER_FRAME = 100;

        //Do not change the lenth for the next constant. 
        public const int MAX_AUX = 6;

        #region Constants

        /// <summary>
        /// Connected event
        /// </summary>
        public const string EVENT_CONNECTED = "connected";
        /// <summary>
        /// You are disconnected event
        /// </summary>
        public const string EVENT_DISCONNECTED = "disconnected";
        /// <summary>
        /// OBDAVIO received command event
        /// </summary>
        public const string EVENT_COMMANDIN = "commandin";
        /// <summary>
        /// OBDAVIO sent command event
        /// </summary>
        public const string EVENT_COMMANDOUT = "commandout";
        /// <summary>
        /// Event has executed an action event
        /// </summary>
        public const string EVENT_EXECUTE_ACTION = "executeaction";
        /// <summary>
        /// Event has started uploading strings
        /// </summary>
        public const string EVENT_STRING_UPLOAD_START = "stringuploadstart";
        /// <summary>
        /// All strings has been uploaded event
        /// </summary>
        public const string EVENT_STRING_UPLOAD_STOP = "stringuploadstop";
        /// <summary>
        /// Event has started uploading actions
        /// </summary>
        public const string EVENT_ACTION_UPLOAD_START = "actionuploadstart";
        /// <summary>
        /// All actions has been uploaded event
        /// </summary>
        public const string EVENT_ACTION_UPLOAD_STOP = "actionuploadstop";

        /// <summary>
        /// Microphone mode has changed event (direct, request, limit5, engineer, etc.)
        /// </summary>
        public const string EVENT_MICMODE = "micmode";
        /// <summary>
        /// A microphone has been activated event
        /// </summary>
        public const string EVENT_MICON = "micon";
        /// <summary>
        /// A microphone has been deactivated event
        /// </summary>
        public const string EVENT_MICOFF = "micoff";
        /// <summary>
        /// A chairman microphone has been activated event
        /// </summary>
        public const string EVENT_MICCHAIRMANON = "micchairmanon";
        /// <summary>
        /// A chairman microphone has been deactivated event
        /// </summary>
        public const string EVENT_MICCHAIRMANOFF = "micchairmanoff";
        /// <summary>
        /// Microphone stream configuration event
        /// </summary>
        public const string EVENT_MICSTREAMCONFIG = "micstreamconfig";
        /// <summary>
        /// Microphone stream activation event
        /// </summary>
        public const string EVENT_MICSTREAMON = "micstreamon";
        /// <summary>
        /// Microphone stream deactivation event
        /// </summary>
        public const string EVENT_MICSTREAMOFF = "micstreamoff";
        /// <summary>
        /// Microphone has been placed in a request state event
        /// </summary>
        public const string EVENT_MICREQUEST = "micrequest";
        /// <summary>
        /// Microphone has been placed in a broken state event
        /// </summary>
        public const string EVENT_MICBROKEN = "micbroken";

        /// <summary>
        /// The voting agenda is open event
        /// </summary>
        public const string EVENT_VOTINGAGENDAOPEN = "votingagendaopen";
        /// <summary>
        /// The voting agenda is closed event
        /// </summary>
        public const string EVENT_VOTINGAGENDACLOSED = "votingagendaclosed";
        /// <summary>
        /// Sends the voting agenda item name event
        /// </summary>
        public const string EVENT_VOTINGAGENDAITEM = "votingagendaitem";
        /// <summary>
        /// Unanimous vote event (aye, no, abstain, didn't vote)
        /// </summary>
        public const string EVENT_VOTINGAGUNANIMOUS = "votingunanimous";
        /// <summary>
        /// Change of voting mode event
        /// </summary>
        public const string EVENT_VOTINGMODE = "votingmode";
        /// <summary>
        /// Voting start event
        /// </summary>
        public const string EVENT_VOTINGSTART = "votingstart";
        /// <summary>
        /// Voting stop event
        /// </summary>
        public const string EVENT_VOTINGSTOP = "votingstop";
        /// <summary>
        /// Voting panel keyhit event
        /// </summary>
        public const string EVENT_VOTINGPANELKEY = "votingpanelkey";
        /// <summary>
        /// Single vote event
        /// </summary>
        public const string EVENT_VOTINGSINGLE = "votingsingle";
        /// <summary>
        /// Real time voting event
        /// </summary>
        public const string EVENT_VOTINGREALTIME = "votingrealtime";

        /// <summary>
        /// Badge in event
        /// </summary>
        public const string EVENT_BADGEIN = "badgein";
        /// <summary>
        /// Badge out event
        /// </summary>
        public const string EVENT_BADGEOUT = "badgeout";
        /// <summary>
        /// Badge in with an id event
        /// </summary>
        public const string EVENT_BADGEIN_ID = "badgein_ID";

        /// <summary>
        /// Floor volume has changed event
        /// </summary>
        public const string EVENT_VOLUMEFLOOR = "volumefloor";
        /// <summary>
        /// Speakers volume has changed event
        /// </summary>
        public const string EVENT_VOLUMESPEAKERS = "volumespeakers";

        /// <summary>
        /// Maximum number of channels event
        /// </summary>
        public const string EVENT_MAXCHANNELS = "maxchannels";
        /// <summary>
        /// Label of a channel event
        /// </summary>
        public const string EVENT_CHANNELLABEL = "channellabel";
        /// <summary>
        /// Channel information event
        /// </summary>
        public const string EVENT_CHANNEL_INFO = "channelinfo";
        /// <summary>
        /// Set a channel event
        /// </summary>
        public const string EVENT_SETCHANNEL = "setchannel";

        /// <summary>
        /// Set the maximum number of microphone that can be activated event
        /// </summary>
        public const string EVENT_MAXMICUP = "maxmicup";
        /// <summary>
        /// Set the maximum number of microphone that can have a request event
        /// </summary>
        public const string EVENT_MAXMICREQUEST = "maxmicreq";
        /// <summary>
        /// Microphone OK event
        /// </summary>
        public const string EVENT_MICOK = "micok";
        /// <summary>
        /// Microphone NOK event
        /// </summary>
        public const string EVENT_MICNOK = "micnok";
        /// <summary>
        /// DCS OK event
        /// </summary>
        public const string EVENT_DCSOK = "dcsok";
        /// <summary>
        /// DCS NOK event
        /// </summary>
        public const string EVENT_DCSNOK = "dcsnok";
        /// <summary>
        /// Clear all requests event
        /// </summary>
        public const string EVENT_CLEARREQUEST = "clearreq";
        /// <summary>
        /// Chairman microphone event
        /// </summary>
        public const string EVENT_PRESIDENT = "president";


        /// <summary>
        /// Device Info event
        /// </summary>
        public const string EVENT_DEVICE_INFO = "deviceinfo";
        /// <summary>
        /// System Info event
        /// </summary>
        public const string EVENT_SYSTEM_INFO = "systeminfo";
        /// <summary>
        /// Limiter gain has changed event (audio mixer)
        /// </summary>
        public const string EVENT_LIMITERGAIN = "limitergain";
        /// <summary>
        /// Gain reduction has changed event (audio mixer)
        /// </summary>
        public const string EVENT_GAINREDUCTION = "gainreduction";
        /// <summary>
        /// RF Frequency has changed event (audio mixer)
        /// </summary>
        public const string EVENT_RF_FREQ = "RfFreq";
        /// <summary>
        /// RF Room Size has changed event (audio mixer)
        /// </summary>
        public const string EVENT_RF_ROOMSIZE = "RfRoomSize";
        /// <summary>
        /// Aux has changed event
        /// </summary>
        public const string EVENT_AUX = "Aux";


        /// <summary>
        /// On initialization of a TMS device event
        /// </summary>
        public const string EVENT_OPENINIT = "OpenInit";
        /// <summary>
        /// On initialization of a TMS device event
        /// </summary>
        public const string EVENT_OPENINITMANUALLY = "OpenInitManually";
        /// <summary>
        /// On closing of a TMS device event
        /// </summary>
        public const string EVENT_CLOSEINIT = "CloseInit";
        /// <summary>
        /// Add to map/list of units event
        /// </summary>
        public const string EVENT_UNITS = "Units";

        #endregion
        #region Data members

        /// <summary>
        /// Default voting mode
        /// </summary>
        public virtual string VOTING_MODE_1OF2 { get { return "VOTE1OF2"; } }
        /// <summary>
        /// Default voting mode
        /// </summary>
        public virtual string VOTING_MODE_1OF3 { get { return "VOTE1OF3"; } }
        /// <summary>
        /// Default voting mode
        /// </summary>
        public virtual string VOTING_MODE_1OF4 { get { return "VOTE1OF4"; } }
        /// <summary>
        /// Default voting mode
        /// </summary>
        public virtual string VOTING_MODE_1OF5 { get { return "VOTE1OF5"; } }

        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_MIC_ON { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_MIC_OFF { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_MIC_CHAIRMAN_ON { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_MIC_CHAIRMAN_OFF { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_MIC_REQUEST { get { return "XXXXXXXXXX"; } }

        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_BADGE_IN { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_BADGE_IN_ID { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_BADGE_OUT { get { return "XXXXXXXXXX"; } }

        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_REQUEST_STATUS { get { return "XXXXXXXXXX"; } }

        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_VOLUME_FLOOR { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_VOLUME_SPEAKERS { get { return "XXXXXXXXXX"; } }

        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_VOTING_AGENDA_OPEN { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_VOTING_AGENDA_CLOSE { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_VOTING_AGENDA_ITEM { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_VOTING_UNANIMOUS { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_VOTING_SINGLE { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_VOTING_ALL { get { return "XXXXXXXXXX"; } }

        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_VOTING_MODE_1OF2 { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_VOTING_MODE_1OF3 { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_VOTING_MODE_1OF4 { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_VOTING_MODE_1OF5 { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_VOTING_VOTING_TEXT { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_VOTING_INITIALIZE { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_VOTING_START { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_VOTING_STOP { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_VOTING_PANEL_KEYHIT { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_VOTING_PANEL_ENABLE { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_VOTING_PANEL_DISABLE { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_VOTING_PANEL_LED_MASK { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_VOTING_PANEL_KEY_MASK { get { return "XXXXXXXXXX"; } }


        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_EXECUTE_ACTION { get { return "XXXXXXXXXX"; } }

        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_GET_MAX_CHANNELS { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_GET_CHANNEL_LABEL { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_SET_CHANNEL { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_SET_MAX_MIC_UP { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_SET_MAX_MIC_REQUEST { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_MIC_OK { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_MIC_NOK { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_DCS_OK { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_DCS_NOK { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_PRESIDENT { get { return "XXXXXXXXXX"; } }

        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_BADGE_REQUIRED_YES { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_BADGE_REQUIRED_NO { get { return "XXXXXXXXXX"; } }

        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_SECRET_VOTING_YES { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_SECRET_VOTING_NO { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_REALTIME_VOTING { get { return "XXXXXXXXXX"; } }

        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_TOGGLE_MICRO { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_SET_MICRO_STATUS { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_MICRO_MODE { get { return "XXXXXXXXXX"; } }

        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_STRING_UPLOAD { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_ACTION_UPLOAD { get { return "XXXXXXXXXX"; } }

        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_ENABLE_MENU { get { return "XXXXXXXXXX"; } }

        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_DCS_MAXCHANNELS { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_DCS_CHANNEL_LABEL { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_CHANNEL_INFO { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_SET_CHANNEL_DONE { get { return "XXXXXXXXXX"; } }

        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_CLEAR_REQUEST { get { return "XXXXXXXXXX"; } }
        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_TOGGLE_REQUEST { get { return "XXXXXXXXXX"; } }

        /// <summary>
        /// TMMS command definition
        /// </summary>
        public virtual string TMS_CMD_MICRO_BUTTON_EVENT { get { return "XXXXXXXXXX"; } }


        /// <summary>
        /// A list of every channels
        /// </summary>
        /// <returns>All channels</returns>
        public TMSChannel[] Channels
        {
            get
            {
                return m_channelList;
            }
        }

        /// <summary>
        /// Number of valid microphones
        /// </summary>
        /// <returns>Count of valid microphones</returns>
        public int NumberOfMicrophones
        {
            // Only microphones flagged IsValid are counted, not all MAX_MICS slots.
            get
            {
                if (m_microList != null)
                {
                    int ndx = 0;
                    foreach (TmsMicro micro in m_microList)
                    {
                        if (micro.IsValid)
                        {
                            ndx++;
                        }
                    }
                    return ndx;
                }
                return 0;
            }
        }

        /// <summary>
        /// Lock object for the uploads
        /// </summary>
        protected string m_lockUpload = "lock";

        /// <summary>
        /// Tms paramaters to save in the tms.xml file
        /// </summary>
        protected TmsParams m_tmsParams;

        /// <summary>
        /// Microphone number
        /// </summary>
        protected int m_micro;
        /// <summary>
        /// Position X of the microphone to be localized
        /// </summary>
        protected int m_microX;
        /// <summary>
        /// Position Y of the microphone to be localized
        /// </summary>
        protected int m_microY;

        /// <summary>
        /// List of microphones (for plugins that do not store device data into an xml file: non-flexvotes plugins)
        /// </summary>
        protected TmsMicro[] m_microList;
        /// <summary>
        /// List of aux
        /// </summary>
        protected TMSAux[] AuxList;
        /// <summary>
        /// List of channels
        /// </summary>
        private TMSChannel[] m_channelList;

        /// <summary>
        /// Method used to know if the agenda item is changed, when this item has been received with the agenda open event
        /// </summary>
        protected string m_votingAgendaItem;

        /// <summary>
        /// List of commands-in to process
        /// </summary>
        private ArrayList m_commandInList;

        /// <summary>
        /// Badge number of an ascending spontaneous badge event (Style 2)
        /// </summary>
        protected int m_badge;

        #endregion
        #region Constructor

        /// <summary>
        /// Constructor for Flex plugin base class.
        /// </summary>
        /// <param name="iFlexPlugIn">Plugin host</param>
        /// <param name="parentControl">Parent control</param>
        public FlexPlugInTms(IFlexPlugIn iFlexPlugIn, Control parentControl):base(iFlexPlugIn, parentControl)
        {
            // If anything throws, the error is reported and construction still completes. Lists
            // built after the failing step stay null.
            try
            {
                // Microphone numbers are 1-based: index i holds microphone i + 1. GetMicro and the
                // badge handlers subtract 1 to reach the slot.
                m_microList = new TmsMicro[MAX_MICS];
                for (int i = 0; i < MAX_MICS; i++)
                {
                    m_microList[i] = new TmsMicro(i + 1);
                }
                // Aux entries follow the same scheme: index i holds port i + 1. NotifyAux takes
                // the array index, not the port number.
                AuxList = new TMSAux[MAX_AUX];
                for (int i = 0; i < MAX_AUX; i++)
                {
                    AuxList[i] = new TMSAux(i + 1);
                }
                m_tmsParams = new TmsParams();

                m_tmsParams.MicroMode = TMSMICRO_MODE.DIRECT;
                m_tmsParams.VolumeFloor = 0;
                m_tmsParams.VolumeSpeakers = 0;
                m_tmsParams.CpuName = "";
                m_tmsParams.CpuIpAddress = "";
                m_tmsParams.CpuSubnetMask = "";
                m_tmsParams.CpuTcpPort = "9000";
                m_tmsParams.CpuMacAddress = "";

                m_votingAgendaItem = null;

                // Only headers added here can be matched by GetCommand. A header handled in
                // ProcessCommand but missing from this list is never dispatched.
                m_commandInList = new ArrayList();

                // These calls go through the virtual TMS_CMD_* properties, so the values of the
                // derived class are stored. Overrides must not rely on anything set in a derived
                // constructor body, because that body runs after this one.
                m_commandInList.Add(TMS_CMD_MIC_ON);
                m_commandInList.Add(TMS_CMD_MIC_OFF);
                m_commandInList.Add(TMS_CMD_MIC_CHAIRMAN_ON);
                m_commandInList.Add(TMS_CMD_MIC_CHAIRMAN_OFF);
                m_commandInList.Add(TMS_CMD_MIC_REQUEST);

                m_commandInList.Add(TMS_CMD_BADGE_IN);
                m_commandInList.Add(TMS_CMD_BADGE_IN_ID);
                m_commandInList.Add(TMS_CMD_BADGE_OUT);

                m_commandInList.Add(TMS_CMD_VOLUME_FLOOR);
                m_commandInList.Add(TMS_CMD_VOLUME_SPEAKERS);

                m_commandInList.Add(TMS_CMD_VOTING_AGENDA_OPEN);
                m_commandInList.Add(TMS_CMD_VOTING_AGENDA_CLOSE);
                m_commandInList.Add(TMS_CMD_VOTING_UNANIMOUS);
                m_commandInList.Add(TMS_CMD_VOTING_AGENDA_ITEM);
                m_commandInList.Add(TMS_CMD_VOTING_SINGLE);
                m_commandInList.Add(TMS_CMD_VOTING_ALL);

                m_commandInList.Add(TMS_CMD_VOTING_MODE_1OF2);
                m_commandInList.Add(TMS_CMD_VOTING_MODE_1OF3);
                m_commandInList.Add(TMS_CMD_VOTING_MODE_1OF4);
                m_commandInList.Add(TMS_CMD_VOTING_MODE_1OF5);
                // After the voting modes, which it is a prefix of.
                m_commandInList.Add(TMS_CMD_REQUEST_STATUS);
                m_commandInList.Add(TMS_CMD_REALTIME_VOTING);
                m_commandInList.Add(TMS_CMD_MICRO_MODE);
                m_commandInList.Add(TMS_CMD_VOTING_VOTING_TEXT);
                m_commandInList.Add(TMS_CMD_VOTING_INITIALIZE);
                m_commandInList.Add(TMS_CMD_VOTING_START);
                m_commandInList.Add(TMS_CMD_VOTING_STOP);
                m_commandInList.Add(TMS_CMD_VOTING_PANEL_KEYHIT);
                m_commandInList.Add(TMS_CMD_VOTING_PANEL_ENABLE);
                m_commandInList.Add(TMS_CMD_VOTING_PANEL_DISABLE);
                m_commandInList.Add(TMS_CMD_VOTING_PANEL_LED_MASK);
                m_commandInList.Add(TMS_CMD_VOTING_PANEL_KEY_MASK);

                m_commandInList.Add(TMS_CMD_EXECUTE_ACTION);

                m_commandInList.Add(TMS_CMD_GET_MAX_CHANNELS);
                m_commandInList.Add(TMS_CMD_GET_CHANNEL_LABEL);
                m_commandInList.Add(TMS_CMD_SET_CHANNEL);

                m_commandInList.Add(TMS_CMD_SET_MAX_MIC_UP);
                m_commandInList.Add(TMS_CMD_SET_MAX_MIC_REQUEST);
                m_commandInList.Add(TMS_CMD_MIC_OK);
                m_commandInList.Add(TMS_CMD_MIC_NOK);
                m_commandInList.Add(TMS_CMD_DCS_OK);
                m_commandInList.Add(TMS_CMD_DCS_NOK);
                m_commandInList.Add(TMS_CMD_CLEAR_REQUEST);
                m_commandInList.Add(TMS_CMD_PRESIDENT);
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.FlexPlugInTms", ex.ToString());
            }
        }

        #endregion

        /// <summary>
        /// List of microphones
        /// </summary>
        public TmsMicro[] MicroList
        {
            get { return (m_microList); }
        }
        /// <summary>
        /// Microphone mode
        /// </summary>
        public string MicroMode
        {
            get { return m_tmsParams.MicroMode.ToString(); }
        }
        /// <summary>
        /// Device number
        /// </summary>
        public string Micro
        {
            get { return m_micro.ToString(); }
        }
        /// <summary>
        /// Position X of the microphone to be localized
        /// </summary>
        public string MicroX
        {
            get { return m_microX.ToString(); }
        }
        /// <summary>
        /// Position Y of the microphone to be localized
        /// </summary>
        public string MicroY
        {
            get { return m_microY.ToString(); }
        }

        /// <summary>
        /// Get if the base class is connected.
        /// </summary>
        /// <returns>True if the base class is connected otherwise returns false.</returns>
        public virtual bool Connected
        {
            get { return false; }
        }

        /// <summary>
        /// Start the Base Class services. This class function is called by the FlexNetPlugin 
        /// as it loads the plugins during initialization. Other FlexPlugin 
        /// functions will not be called until the Start call returns.
        /// </summary>
        /// <param name="config">This is the configuration string that was set up for the plugin 
        /// in the file config.xml by the user. It allows the configuration for a 
        /// plugin to be easily specified. It also allows different configurations 
        /// for the same plugin using differenct configuration strings in config.xml.</param>
        /// <returns>True if functions starts successfully, false otherwise.</returns>        
        public virtual bool Start(string config)
        {
            return true;
        }

        /// <summary>
        /// Stops the FlexPlugInBase service
        /// </summary>
        /// <returns>True if functions stops successfully, false otherwise.</returns>        
        public virtual bool Stop()
        {
            return true;
        }

        /// <summary>
        /// Enable the plugin logging file
        /// </summary>
        /// <param name="loggingFile">log file name</param>
        /// <returns>True if functions succeeded, false otherwise.</returns>        
        public virtual bool EnableLogging(string loggingFile)
        {
            return true;
        }

        /// <summary>
        /// Disable the plugin logging file
        /// </summary>
        /// <returns>True if functions succeeded, false otherwise.</returns>        
        public virtual bool DisableLogging()
        {
            return true;
        }

        /// <summary>
        /// This function sends commands to the current Plugin device.
        /// </summary>
        /// <param name="command">Actual command to send to plugin device.</param>
        /// <returns>True if the command has been sent successfully, otherwise returns false.</returns>
        public virtual bool Command2CE(string command)
        {
            return true;
        }


        /// <summary>
        /// Number format 
        /// </summary>
        ///		<param name="number">number to format</param>
        ///		<param name="length">number max length</param>
        protected string NumberFormat(int number, int length)
        {
            try
            {
                // The negative sign takes one of the available characters
                if (number < 0)
                {
                    // A minus sign uses one of the available characters. For example, -5 with
                    // length 4 is formatted with "d3" as "-005", which keeps the field 4
                    // characters wide.
                    length--;
                }

                // "d" pads with leading zeros but never truncates. 42 with length 4 gives "0042",
                // but 12345 gives "12345", which shifts every field after it.
                return number.ToString("d" + length.ToString());
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.NumberFormat", ex.ToString());
            }
            // On failure the caller still gets a 4-character placeholder, whatever width was
            // requested.
            return "0000";
        }

        /// <summary>
        /// text format 
        /// </summary>
        ///		<param name="text">text to format</param>
        ///		<param name="length">string max length</param>
        protected string TextFormat(string text, int length)
        {
            try
            {
                // PadRight only widens. Text longer than length is passed through whole and shifts
                // the fields that follow. Null text throws, the error is reported, and the
                // placeholder is returned instead.
                return text.PadRight(length, ' ');
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.TextFormat", ex.ToString());
            }
            // The fallback is the same 4-character placeholder used by NumberFormat, not a padded
            // text field.
            return "0000";
        }

        /// <summary>
        /// Set headphone volume
        /// </summary>
        /// <value>Volume reduction</value>
        public virtual int VolumeFloor
        {
            get
            {
                return m_tmsParams.VolumeFloor;
            }

            set
            {
                // The floor volume is clamped to 0 to 12 and sent as 2 digits, for example 7
                // becomes "07". Both volume events are raised, not only the floor one.
                m_tmsParams.VolumeFloor = (value > 12) ? 12 : ((value < 0) ? 0 : value);
                Command2CE(TMS_CMD_VOLUME_FLOOR + NumberFormat(m_tmsParams.VolumeFloor, 2));
                NotifyVolumes();
            }
        }

        /// <summary>
        /// Generates event EVENT_VOLUME_XXX
        /// </summary>
        protected void NotifyVolumes()
        {
            try
            {
                FlexArgList args = new FlexArgList();

                args.Add("Volume", m_tmsParams.VolumeFloor.ToString());
                m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_VOLUMEFLOOR, args, "Floor volume has changed.");

                args = new FlexArgList();
                args.Add("Volume", m_tmsParams.VolumeSpeakers.ToString());
                m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_VOLUMESPEAKERS, args, "Speakers volume has changed.");
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.NotifyVolumes", ex.ToString());
            }
        }

        /// <summary>
        /// Set speaker volume
        /// </summary>
        /// <value>Volume reduction</value>
        public virtual int VolumeSpeakers
        {
            get
            {
                return m_tmsParams.VolumeSpeakers;
            }

            set
            {
                // The speakers volume is clamped to 0 to 15 and sent as 2 digits. NotifyVolumes
                // reports both volumes.
                m_tmsParams.VolumeSpeakers = (value > 15) ? 15 : ((value < 0) ? 0 : value);
                Command2CE(TMS_CMD_VOLUME_SPEAKERS + NumberFormat(m_tmsParams.VolumeSpeakers, 2));
                NotifyVolumes();
            }
        }

        /// <summary>
        /// Event when max mic is changed
        /// </summary>
        protected void NotifyMaxMicUp()
        {
            try
            {
                FlexArgList args = new FlexArgList();

                args.Add("Number", m_tmsParams.MaxMicUp.ToString());
                m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_MAXMICUP, args, "Max Mic Up has changed.");
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.NotifyMaxMicUp", ex.ToString());
            }
        }

        /// <summary>
        /// Event for LimiterGain parameter has changed
        /// </summary>
        protected void NotifyLimiterGain()
        {
            try
            {
                FlexArgList args = new FlexArgList();

                args.Add("Number", m_tmsParams.LimiterGain.ToString());
                m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_LIMITERGAIN, args, "Limiter gain has changed.");
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.NotifyLimiterGain", ex.ToString());
            }
        }

        /// <summary>
        /// Event for the GainReduction parameter has changed
        /// </summary>
        protected void NotifyGainReduction()
        {
            try
            {
                FlexArgList args = new FlexArgList();

                args.Add("Number", m_tmsParams.GainReduction.ToString());
                m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_GAINREDUCTION, args, "Gain reduction has changed.");
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.NotifyGainReduction", ex.ToString());
            }
        }

        /// <summary>
        /// Event for the RfFreq parameter has changed
        /// </summary>
        protected void NotifyRfFreq()
        {
            try
            {
                FlexArgList args = new FlexArgList();

                args.Add("Number", m_tmsParams.RfFreq.ToString());
                m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_RF_FREQ, args, "RF Freq has changed.");
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.NotifyRfFreq", ex.ToString());
            }
        }

        /// <summary>
        /// Event for the Room Size parameter has changed
        /// </summary>
        protected void NotifyRfRoomSize()
        {
            try
            {
                FlexArgList args = new FlexArgList();

                args.Add("Number", m_tmsParams.RfRoomSize.ToString());
                m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_RF_ROOMSIZE, args, "RF Room Size has changed.");
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.NotifyRfRoomSize", ex.ToString());
            }
        }


        /// <summary>
        /// Generates event EVENT_MIC_MODE
        /// </summary>
        protected void NotifyMicMode()
        {
            try
            {
                FlexArgList args = new FlexArgList();

                args.Add("MicroMode", m_tmsParams.MicroMode.ToString());
                m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_MICMODE, args, "Microphone mode has changed.");
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.NotifyMicMode", ex.ToString());
            }
        }


        /// <summary>
        /// Generates event EVENT_AUX_XXX
        /// </summary>
        /// <param name="port">Aux port id</param>
        protected void NotifyAux(int port)
        {
            try
            {
                FlexArgList args = new FlexArgList();

                args.Add("AuxType", AuxList[port].Type.ToString());
                args.Add("AuxPort", AuxList[port].Port.ToString());
                args.Add("AuxStatus", AuxList[port].Status.ToString());
                args.Add("AuxVolume", AuxList[port].Volume.ToString());
                args.Add("AuxChan", AuxList[port].Chan.ToString());
                m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_AUX, args, "Aux has changed.");
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.NotifyAux", ex.ToString());
            }
        }

        /// <summary>
        /// Generates event EVENT_INITIALIZATION_XXX
        /// </summary>
        protected void NotifyOpenInit()
        {
            try
            {
                FlexArgList args = new FlexArgList();

                m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_OPENINIT, args, "OpenInit has been executed.");
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.NotifyOpenInit", ex.ToString());
            }
        }

        /// <summary>
        /// Generates event EVENT_INITIALIZATION_XXX
        /// </summary>
        protected void NotifyReOpenInitManually()
        {
            try
            {
                FlexArgList args = new FlexArgList();

                m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_OPENINITMANUALLY, args, "ReOpenInitManually has been executed.");
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.NotifyReOpenInitManually", ex.ToString());
            }
        }

        /// <summary>
        /// Generates event EVENT_FINALIZATION_XXX
        /// </summary>
        protected void NotifyCloseInit()
        {
            try
            {
                FlexArgList args = new FlexArgList();
                m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_CLOSEINIT, args, "CloseInit has been executed.");
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.NotifyCloseInit", ex.ToString());
            }
        }


        /// <summary>
        /// List every data of a unit organized in a data table.
        /// This list is to be regenerated every intialisation.
        /// For each line two columns as a minimum: Name, Value
        /// </summary>
        protected void NotifyUnits(TmsMicro micro)
        {
            try
            {
                // Forward the event
                FlexArgList args = new FlexArgList();

                args.Add("Number", micro.Number.ToString());

                args.Add("Serial", micro.SerialNumber.ToString());
                args.Add("State", micro.UnitStatus.ToString());
                args.Add("Id", micro.UnitId.ToString());
                args.Add("Chairman", micro.Chairman.ToString());
                args.Add("RfStatus", micro.RfStatus.ToString());
                args.Add("BatStatus", micro.BatteryStatus.ToString());
                args.Add("Version", micro.FirmwareVersion.ToString());

                m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_UNITS, args, "Units.");
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.NotifyUnits", ex.ToString());
            }
        }

        /// <summary>
        /// Event when m_tmsParams.CpuName changed
        /// </summary>
        protected void NotifyDeviceInfo()
        {
            try
            {
                FlexArgList args = new FlexArgList();

                args.Add("CpuName", m_tmsParams.CpuName);
                args.Add("CpuIpAddress", m_tmsParams.CpuIpAddress);
                args.Add("CpuSubnetMask", m_tmsParams.CpuSubnetMask);
                args.Add("CpuMacAddress", m_tmsParams.CpuMacAddress);
                args.Add("CpuTcpPort", m_tmsParams.CpuTcpPort);
                m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_DEVICE_INFO, args, "Device Info has changed.");
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.NotifyDeviceInfo", ex.ToString());
            }
        }

        /// <summary>
        /// Event when the system information changed
        /// </summary>
        protected void NotifySystemInfo()
        {
            try
            {
                FlexArgList args = new FlexArgList();

                args.Add("SysSerialNmbr", m_tmsParams.SysSerialNmbr);
                args.Add("SysModelName", m_tmsParams.SysModelName);
                args.Add("SysHardwareVersion", m_tmsParams.SysHardwareVersion);
                args.Add("SysBootVersion", m_tmsParams.SysBootVersion);
                args.Add("SysFirmwareVersion", m_tmsParams.SysFirmwareVersion);
                args.Add("SysFpgaVersion", m_tmsParams.SysFpgaVersion);
                args.Add("SysRfHardware1Version", m_tmsParams.SysRfHardware1Version);
                args.Add("SysRfHardware2Version", m_tmsParams.SysRfHardware2Version);
                args.Add("SysRfSoft1Version", m_tmsParams.SysRfSoft1Version);
                args.Add("SysRfSoft2Version", m_tmsParams.SysRfSoft2Version);
                m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_SYSTEM_INFO, args, "System Info has changed.");
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.NotifyDeviceInfo", ex.ToString());
            }
        }


        /// <summary>
        /// Add micro to list of chairmen, repeat add command has no effect
        /// </summary>
        /// <param name="id">Seat number</param>
        /// <returns>True if successfull</returns>
        public virtual bool AddChairmen(int id)
        {
            return (true);
        }

        /// <summary>
        /// Remove micro to list of chairmen, repeat remove command is ignored
        /// </summary>
        /// <param name="id">Seat number</param>
        /// <returns>True if successfull</returns>
        public virtual bool RemoveChairmen(int id)
        {
            return (true);
        }

        /// <summary>
        /// Empty the list of chairmen
        /// </summary>
        /// <returns>True if successfull</returns>
        public virtual bool RemoveAllChairmen()
        {
            return (true);
        }

        /// <summary>
        /// Turn on/off badge required to open microphone
        /// </summary>
        /// <param name="b_required">True if a badge is required</param>
        public virtual void BadgeRequired(bool b_required)
        {
            Command2CE(b_required ? TMS_CMD_BADGE_REQUIRED_YES : TMS_CMD_BADGE_REQUIRED_NO);
        }

        /// <summary>
        /// Sets up voting string of information to display on the screen
        /// </summary>
        public virtual void SetVotingText(string voteItem, string amendment, string description, string object1, string object2, string object3,
            string debateNumber)
        {
            // Each field is padded and then cut, so it is always exactly its width. For example,
            // "Item12" becomes "Item" and "A" becomes "A  " in a 3-wide field. The whole text
            // after the header is 4+3+250+3+3+3+3 = 269 characters. No argument may be null,
            // because nothing here catches the exception.
            Command2CE(TMS_CMD_VOTING_VOTING_TEXT.ToString() +
                voteItem.PadRight(4, ' ').Substring(0, 4) +
                amendment.PadRight(3, ' ').Substring(0, 3) +
                description.PadRight(250, ' ').Substring(0, 250) +
                object1.PadRight(3, ' ').Substring(0, 3) +
                object2.PadRight(3, ' ').Substring(0, 3) +
                object3.PadRight(3, ' ').Substring(0, 3) +
                debateNumber.PadRight(3, ' ').Substring(0, 3));
        }
        /// <summary>
        /// Starts a voting item in the voting system
        /// </summary>
        ///  <param name="b_realtime">Real time or end of time</param>
        ///  <param name="b_badge">Use badge or no</param>
        ///  <param name="b_secret">Secret or not secret</param>
        ///  <param name="mode">1of2, 1of3, 1of4, etc.</param>
        ///  <param name="votingItemTitle">Title of the voting item</param>
        public virtual void StartVoting(bool b_realtime, bool b_badge, bool b_secret, int mode, string votingItemTitle)
        {
            // The initialize command is always sent before the start command.
            Command2CE(TMS_CMD_VOTING_INITIALIZE.ToString());
            // Modes below 3 are raised to 3, so 1 or 2 are sent as 3. The mode is appended without
            // padding, so 10 or more adds two characters.
            mode = ((mode <= 3) ? 3 : mode);
            Command2CE(TMS_CMD_VOTING_START.ToString()
                + (b_realtime ? "1" : "0")
                + (b_badge ? "1" : "0")
                + (b_secret ? "1" : "0")
                + mode.ToString());
        }

        /// <summary>
        /// Stops voting
        /// </summary>
        public virtual void StopVoting()
        {
            Command2CE(TMS_CMD_VOTING_STOP.ToString());
        }

        /// <summary>
        /// Enable or disable a voting panel
        /// </summary>
        /// <param name="id"> Panel number (seat number)</param>
        public virtual void EnableVotingPanel(int id, bool b_enabled)
        {
            try
            {
                // Zero or a negative panel number becomes 9999, which addresses every panel at
                // once.
                if (id <= 0) id = 9999;		// broadcast to every panels
                if (b_enabled)
                {
                    Command2CE(TMS_CMD_VOTING_PANEL_ENABLE.ToString() + NumberFormat(id, 4));
                }
                else
                {
                    Command2CE(TMS_CMD_VOTING_PANEL_DISABLE.ToString() + NumberFormat(id, 4));
                }
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.Vote", ex.ToString());
            }
        }

        /// <summary>
        /// Enable all or none of the votes by this panel
        /// </summary>
        /// <param name="id"> Panel number (seat number)</param>
        public virtual void EnableVotingPanelKeys(int id, bool b_enabled)
        {
            try
            {
                if (id <= 0) id = 9999;		// broadcast to every panels
                Command2CE(TMS_CMD_VOTING_PANEL_KEY_MASK.ToString() + NumberFormat(id, 4) + (b_enabled ? "1" : "0"));
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.Vote", ex.ToString());
            }
        }

        /// <summary>
        /// Set a panel vote on (during voting)
        /// </summary>
        /// <param name="id"> Panel number (seat number)</param>
        /// <param name="b_on"> Vote led on or off</param>
        /// <returns>True on success, otherwise false</returns>
        public virtual bool SetVotingPanelVote(int id, bool b_on)
        {
            try
            {
                if (id <= 0) id = 9999;		// broadcast to every panels

                // A mask of 32 is bit 5, which is above the five option bits (1 to 31) that
                // SetVotingPanelOption uses.
                return (Command2CE(TMS_CMD_VOTING_PANEL_LED_MASK.ToString() + NumberFormat(id, 4) + NumberFormat(32, 2) + (b_on ? "1" : "0")));
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.Vote", ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Set one or many panel votes on, or off (during voting)
        /// </summary>
        /// <param name="id"> Panel number (seat number)</param>
        /// <param name="option"> Set up the panel vote option leds (ex: in 1of3, led 1, 2 and 3 exists, then so far v is admissible zero (all), 1, 2 or 3)</param>
        /// <param name="b_on"> on or off</param>
        /// <returns>True on success, otherwise false</returns>
        public virtual bool SetVotingPanelOption(int id, int option, bool b_on)
        {
            try
            {
                if (id <= 0) id = 9999;		// broadcast to every panels
                int mask;
                // Zero or less selects all five option LEDs (mask 31). Otherwise one bit is set:
                // option 3 gives 1 << 2 = 4, sent as "04". Options above 7 give masks of 128 or
                // more, which are wider than 2 characters.
                if (option <= 0) mask = 31;
                else mask = 1 << (option - 1);

                return (Command2CE(TMS_CMD_VOTING_PANEL_LED_MASK.ToString() + NumberFormat(id, 4) + NumberFormat(mask, 2) + (b_on ? "1" : "0")));
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.Vote", ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Vote yea on a panel (during voting)
        /// </summary>
        /// <param name="id"> Panel number (seat number)</param>
        /// <param name="option"> Vote yea is one, vote nay is two, etc.</param>
        public virtual void Vote(int id, int option)
        {
            try
            {
                // An option outside 1 to 5 is reported, but the vote command is still sent.
                if (option < 1 || option > 5)
                {
                    m_iFlexPlugIn.FlexPlugInError(this, "Invalid vote '" + id.ToString() + "'.", null);
                }
                // The option is appended unpadded after the 4-digit panel number, so the device
                // receives one digit for options 0 to 9.
                Command2CE(TMS_CMD_VOTING_SINGLE.ToString() + NumberFormat(id, 4) + option.ToString());
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.Vote", ex.ToString());
            }
        }

        /// <summary>
        /// Toggle microphone 
        /// </summary>
        /// <param name="id">Seat number, not used has microhone talks with seat number</param>
        /// <param name="micro">Microphone number</param>
        /// <param name="b_overruleRequest">True overrules request is always set off, false toggles on/off/request</param>
        public virtual void ToggleMicrophone(int id, int micro, bool b_overruleRequest)
        {
            // With overrule set, a toggle command is sent. Otherwise a button-press event is sent,
            // which lets the device cycle through on, off and request itself.
            if (b_overruleRequest)
            {
                Command2CE(TMS_CMD_TOGGLE_MICRO + NumberFormat(micro, 4));
            }
            else
            {
                Command2CE(TMS_CMD_MICRO_BUTTON_EVENT + NumberFormat(micro, 4));
            }
        }

        /// <summary>
        /// Turns microphone on or off
        /// </summary>
        /// <param name="id">Seat number, not used has microhone talks with seat number</param>
        /// <param name="micro">Microphone number</param>
        public virtual void SwitchMicrophone(int id, int micro, bool b_on)
        {
            Command2CE(TMS_CMD_SET_MICRO_STATUS + NumberFormat(micro, 4) + (b_on ? "1" : "0"));
        }

        /// <summary>
        /// Turns microphone on or off to localize it
        /// </summary>
        /// <param name="id">Seat number, also used as microphone number</param>
        public virtual void Localize(int id, bool b_on)
        {
            // The seat number is used as the microphone number.
            SwitchMicrophone(id, id, b_on);
        }

        /// <summary>
        /// Set microphone mode. See TMSMICRO_MODE in hrc_tms_local.h for settings
        /// </summary>
        public virtual bool SetMicrophoneMode(string mode)
        {
            TMSMICRO_MODE v;

            // Make sure what was passed in is a type of mode we know about first ... if it's
            // not, fall back to the direct mode
            if (IsMicroModeDefined(mode))
            {
                // Convert the text/int mode to a type we know
                v = (TMSMICRO_MODE)Enum.Parse(typeof(TMSMICRO_MODE), mode, true);
            }
            else
            {
                v = TMSMICRO_MODE.DIRECT;
            }

            // The mode is sent as a 2-digit number. Local state and the event change only if
            // Command2CE reports success, so a failed send leaves MicroMode as it was.
            if (Command2CE(TMS_CMD_MICRO_MODE + NumberFormat((int)v, 2)))
            {
                FlexArgList args = new FlexArgList();
                m_tmsParams.MicroMode = v;
                args.Add("MicroMode", m_tmsParams.MicroMode.ToString());
                m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_MICMODE, args, "Microphone mode has changed.");
                return true;
            }
            return false;
        }

        /// <summary>
        /// True if the text is a known mode name (any letter case) or a defined mode number
        /// </summary>
        protected static bool IsMicroModeDefined(string mode)
        {
            int n;
            if (int.TryParse(mode, out n))
            {
                return Enum.IsDefined(typeof(TMSMICRO_MODE), Enum.ToObject(typeof(TMSMICRO_MODE), n));
            }
            foreach (string name in Enum.GetNames(typeof(TMSMICRO_MODE)))
            {
                if (string.Equals(name, mode, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        /// <summary>
        /// Changes microphone mode - outside world will rarley need to use since as 
        /// the microphone mode changes all clients would need to resychonrize
        /// </summary>
        public virtual void ChangeMicrophoneMode(int change)
        {
            // The new mode is the current one shifted by change, clamped to 0 to 9. For example,
            // mode 8 with change +5 becomes 9.
            int v = (int)m_tmsParams.MicroMode + change;

            // Remember this is the max mode so we won't let this go over the max
            if (v < 0)
            {
                v = 0;
            }
            if (v >= 10)
            {
                v = 9;
            }
            SetMicrophoneMode(v.ToString());
        }

        /// <summary>
        /// change floor volume - outside world will rarley need to use since as 
        /// volume changes all clients would need to resychonrize
        /// </summary>
        public virtual void ChangeVolumeFloor(int change)
        {
            // This goes through the VolumeFloor setter, so the result is clamped, sent and
            // notified. For example, 11 + 3 is stored as 12.
            VolumeFloor += change;
        }

        /// <summary>
        /// changes speakers volume - outside world will rarley need to use since as 
        /// volume changes all clients would need to resychonrize
        /// </summary>
        public virtual void ChangeVolumeSpeakers(int change)
        {
            VolumeSpeakers += change;
        }


        /// <summary>
        /// If units support badging microphones, send badge in information to control system
        /// </summary>
        /// <param name="micro">Microphone number</param>
        /// <param name="badge">Badge number</param>
        /// <param name="lastName">Delgate last name</param>
        /// <param name="firstName">Delgate first giving name</param>
        /// <param name="party">Party affiliation</param>
        /// <param name="district">District affiliation</param>
        /// <param name="b_votingRight">True has a voting right, false doesn't</param>
        public virtual void BadgeIn(int micro, int badge, string lastName, string firstName, string party,
            string district, bool b_votingRight)
        {
            // The fields are micro(4), badge(4), last name(40), party(3), district(30), first
            // name(20), then a 1-character voting right. The first name comes after the district,
            // not after the last name. Texts longer than their width are not cut.
            Command2CE(TMS_CMD_BADGE_IN.ToString()
                + NumberFormat(micro, 4)
                + NumberFormat(badge, 4)
                + TextFormat(lastName, 40)
                + TextFormat(party, 3)
                + TextFormat(district, 30)
                + TextFormat(firstName, 20)
                + (b_votingRight ? "1" : "0"));
        }

        /// <summary>
        /// If units support badging microphones, send badge out information to control system
        /// </summary>
        /// <param name="micro">Microphone number</param>
        public virtual void BadgeOut(int micro)
        {
            Command2CE(TMS_CMD_BADGE_OUT.ToString() + NumberFormat(micro, 4));
        }

        /// <summary>
        /// Get a number of channels, generates EVENT_MAXCHANNELS
        /// </summary>
        public virtual void GetMaxChannels()
        {
            Command2CE(TMS_CMD_GET_MAX_CHANNELS.ToString());
        }


        /// <summary>
        /// Get a channel label name, generates EVENT_CHANNELLABEL, up to Channels have been read.
        /// </summary>
        /// <param name="channelNumber">Channel number</param>
        public virtual void GetChannelLabel(int channelNumber)
        {
            Command2CE(TMS_CMD_GET_CHANNEL_LABEL + NumberFormat(channelNumber, 2));
        }

        /// <summary>
        /// Set a channel, generates EVENT_SETCHANNEL
        /// </summary>
        /// <param name="microphoneNumber">Microphone number</param>
        /// <param name="channelISOLabel">Channel label, must not be null</param>
        /// <param name="volume">Channel volume</param>
        public virtual void SetChannel(int microphoneNumber, string channelISOLabel, int volume)
        {
            // Lookup thie channel number by label
            int channelNumber = 0;
            // Labels are compared after trimming. If several channels match, the last one wins. If
            // none matches, channel number 0 is sent. m_channelList must already be filled by a
            // max-channels reply, or this throws.
            for (int i = 0; i < m_channelList.Length; i++)
            {
                if (m_channelList[i] != null && m_channelList[i].ISOLabel.Trim() == channelISOLabel.Trim())
                    channelNumber = m_channelList[i].ID;
            }

            // An empty label sends type 01; any other label sends type 02 together with the
            // looked-up channel number.
            if (channelISOLabel == "")
            {
                Command2CE(TMS_CMD_SET_CHANNEL + NumberFormat(microphoneNumber, 4) +
                    NumberFormat(1, 2) +
                    NumberFormat(channelNumber, 2) +
                    NumberFormat(volume, 2));
            }
            else
            {
                Command2CE(TMS_CMD_SET_CHANNEL + NumberFormat(microphoneNumber, 4) +
                    NumberFormat(2, 2) +
                    NumberFormat(channelNumber, 2) +
                    NumberFormat(volume, 2));
            }
        }

        /// <summary>
        /// Set a channel, generates EVENT_SETCHANNEL
        /// </summary>
        /// <param name="microphoneNumber">Microphone number</param>
        /// <param name="channelNumber">Channel number</param>
        /// <param name="volume">Channel volume</param>
        public virtual void SetChannelId(int microphoneNumber, int channelNumber, int volume)
        {
            // This always uses type 02 and sends the given channel number without any label
            // lookup.
            Command2CE(TMS_CMD_SET_CHANNEL + NumberFormat(microphoneNumber, 4) +
                NumberFormat(2, 2) +
                NumberFormat(channelNumber, 2) +
                NumberFormat(volume, 2));
        }


        /// <summary>
        /// Get and set LimiterGain
        /// </summary>
        /// <value>LimiterGain value</value>
        public virtual int LimiterGain
        {
            get
            {
                return m_tmsParams.LimiterGain;
            }

            set
            {
                // Stored only and clamped to 0 to 9. Nothing is sent to the device and no event is
                // raised.
                m_tmsParams.LimiterGain = (value > 9) ? 9 : ((value < 0) ? 0 : value);
            }
        }

        /// <summary>
        /// Get and set GainReduction
        /// </summary>
        /// <value>GainReduction value</value>
        public virtual int GainReduction
        {
            get
            {
                return m_tmsParams.GainReduction;
            }

            set
            {
                m_tmsParams.GainReduction = (value > 9) ? 9 : ((value < 0) ? 0 : value);
            }
        }

        /// <summary>
        /// Get and set RfFreq
        /// </summary>
        /// <value>RfFreq value</value>
        public virtual int RfFreq
        {
            get
            {
                return m_tmsParams.RfFreq;
            }

            set
            {
                m_tmsParams.RfFreq = (value > 9) ? 9 : ((value < 0) ? 0 : value);
            }
        }

        /// <summary>
        /// Get and set RfRoomSize
        /// </summary>
        /// <value>RfRoomSize value</value>
        public virtual int RfRoomSize
        {
            get
            {
                return m_tmsParams.RfRoomSize;
            }

            set
            {
                m_tmsParams.RfRoomSize = (value > 9) ? 9 : ((value < 0) ? 0 : value);
            }
        }


        /// <summary>
        /// Set the maximum number of microphone that can be activated, generates EVENT_MAXMICUP.
        /// </summary>
        /// <param name="Number">Maximum number of microphone that can be activated</param>
        public virtual void SetMaxMicUp(int Number)
        {
            Command2CE(TMS_CMD_SET_MAX_MIC_UP.ToString() + NumberFormat(Number, 2));
        }

        /// <summary>
        /// Get and set MaxMicUp - 1..9
        /// </summary>
        /// <value>MaxMicUp number</value>
        public virtual int MaxMicUp
        {
            get
            {
                return m_tmsParams.MaxMicUp;
            }

            set
            {
                // Clamped to 1 to 9, so 0 becomes 1. It is sent as 2 digits. SetMaxMicUp sends its
                // argument unclamped and does not store it.
                m_tmsParams.MaxMicUp = (value > 9) ? 9 : ((value < 1) ? 1 : value);
                Command2CE(TMS_CMD_SET_MAX_MIC_UP.ToString() + NumberFormat(m_tmsParams.MaxMicUp, 2));
            }
        }


        /// <summary>
        /// Set the maximum number of microphone that can be wait in a queue, generates EVENT_MAXMICREQUEST.
        /// </summary>
        /// <param name="Number">Maximum number of microphone that can have a request</param>
        public virtual void SetMaxMicRequest(int Number)
        {
            Command2CE(TMS_CMD_SET_MAX_MIC_REQUEST.ToString() + NumberFormat(Number, 3));
        }

        /// <summary>
        /// Get and set MaxMicrequest - 0..50
        /// </summary>
        /// <value>MaxMicRequest number</value>		
        public virtual int MaxMicrequest
        {
            get
            {
                return m_tmsParams.MaxMicRequest;
            }

            set
            {
                // Clamped to 0 to 50 and sent as 3 digits, for example 7 becomes "007".
                // SetMaxMicRequest sends its argument unclamped and does not store it.
                m_tmsParams.MaxMicRequest = (value > 50) ? 50 : ((value < 0) ? 0 : value);
                Command2CE(TMS_CMD_SET_MAX_MIC_REQUEST.ToString() + NumberFormat(m_tmsParams.MaxMicRequest, 3));
            }
        }

        /// <summary>
        /// Clear a request back to off state
        /// </summary>
        /// <param name="Number">Microphone number to clear</param>
        public virtual void ClearRequest(int Number)
        {
            Command2CE(TMS_CMD_CLEAR_REQUEST.ToString() + NumberFormat(Number, 4));
        }


        /// <summary>
        /// Clear all requests
        /// </summary>
        public virtual void ClearAllRequests()
        {
            // 9999 is the broadcast number here as well, so requests are cleared on every
            // microphone.
            Command2CE(TMS_CMD_CLEAR_REQUEST.ToString() + "9999");
        }


        /// <summary>
        /// Clear all microphone's status
        /// </summary>
        /// <param name="b_presidentsAlso">True: chairman microphones will be also cleared, False: will be kept</param>
        public virtual void ClearAllONs(bool b_presidentsAlso)
        {
        }

        /// <summary>
        /// Called on TMS system initialization
        /// </summary>
        public virtual void OpenInit()
        {
        }

        /// <summary>
        /// Called on TMS system initialization for re-initialization to manual mode
        /// </summary>
        public virtual void ReInitManually()
        {
        }

        /// <summary>
        /// Called on TMS device de-initialization 
        /// </summary>
        public virtual void CloseInit()
        {
        }

        /// <summary>
        /// Reset the list's validity. This list will be filled with only valid microphones at initialization.
        /// </summary>
        public void SetAllMicrophonesInvalid()
        {
            try
            {
                // With no list there is nothing to reset. Afterwards NumberOfMicrophones counts 0
                // until the initialization marks microphones valid again.
                if (m_microList == null) return;
                foreach (TmsMicro micro in m_microList)
                {
                    micro.IsValid = false;
                }
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.GetMicrophonePositions", ex.ToString());
            }
        }

        /// <summary>
        /// Find a microphone, according to its microphone number.
        /// </summary>
        /// <param name="micro">Microphone number</param>
        /// <returns>Microphone structure or null</returns>
        public TmsMicro GetMicro(int micro)
        {
            try
            {
                // Numbers outside 1 to the list length return null instead of throwing. Callers
                // that use the result directly get a NullReferenceException, which their own catch
                // reports.
                if (micro <= 0 || micro > m_microList.Length)
                {
                    return null;
                }
                return m_microList[micro - 1];
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.FindMicro", ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Voting mode event
        /// </summary>
        /// <param name="votingMode">Mode</param>
        protected virtual void VotingModeHasChanged(string votingMode)
        {
            FlexArgList args = new FlexArgList();

            args.Add("VotingMode", votingMode);
            m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_VOTINGMODE, args, "Voting mode has changed.");
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Create a synchronize list to process for FlexVote viewers
        /// </summary>
        /// <returns>The synchronize list</returns>
        public virtual EventSyncList CreateSynchronizeList()
        {
            // The list is built in a fixed order: device info, system info, scalar parameters, aux
            // ports, chairmen, microphone states, badges, channel labels. On any exception null is
            // returned, not a partial list.
            FlexArgList args = new FlexArgList();

            EventSyncList list;
            try
            {
                list = new EventSyncList();

                args = new FlexArgList(EVENT_DEVICE_INFO);
                args.Add("CpuName", m_tmsParams.CpuName);
                args.Add("CpuIpAddress", m_tmsParams.CpuIpAddress);
                args.Add("CpuSubnetMask", m_tmsParams.CpuSubnetMask);
                args.Add("CpuMacAddress", m_tmsParams.CpuMacAddress);
                args.Add("CpuTcpPort", m_tmsParams.CpuTcpPort);
                list.Add(args);

                args = new FlexArgList(EVENT_SYSTEM_INFO);
                args.Add("SysSerialNmbr", m_tmsParams.SysSerialNmbr);
                args.Add("SysModelName", m_tmsParams.SysModelName);
                args.Add("SysHardwareVersion", m_tmsParams.SysHardwareVersion);
                args.Add("SysBootVersion", m_tmsParams.SysBootVersion);
                args.Add("SysFirmwareVersion", m_tmsParams.SysFirmwareVersion);
                args.Add("SysFpgaVersion", m_tmsParams.SysFpgaVersion);
                args.Add("SysRfHardware1Version", m_tmsParams.SysRfHardware1Version);
                args.Add("SysRfHardware2Version", m_tmsParams.SysRfHardware2Version);
                args.Add("SysRfSoft1Version", m_tmsParams.SysRfSoft1Version);
                args.Add("SysRfSoft2Version", m_tmsParams.SysRfSoft2Version);
                list.Add(args);

                list.Add(EVENT_VOLUMEFLOOR, "Volume", m_tmsParams.VolumeFloor.ToString());
                list.Add(EVENT_VOLUMESPEAKERS, "Volume", m_tmsParams.VolumeSpeakers.ToString());
                list.Add(EVENT_MICMODE, "MicroMode", m_tmsParams.MicroMode.ToString());
                list.Add(EVENT_MAXMICUP, "Number", m_tmsParams.MaxMicUp.ToString());
                list.Add(EVENT_MAXMICREQUEST, "Number", m_tmsParams.MaxMicRequest.ToString());

                list.Add(EVENT_LIMITERGAIN, "LimiterGain", m_tmsParams.LimiterGain.ToString());
                list.Add(EVENT_GAINREDUCTION, "GainReduction", m_tmsParams.GainReduction.ToString());
                // For these two entries the event name is also used as the argument name.
                list.Add(EVENT_RF_FREQ, EVENT_RF_FREQ, m_tmsParams.RfFreq.ToString());
                list.Add(EVENT_RF_ROOMSIZE, EVENT_RF_ROOMSIZE, m_tmsParams.RfRoomSize.ToString());

                for (int i = 0; i < AuxList.Length; i++)
                {
                    args = new FlexArgList(EVENT_AUX);
                    args.Add("AuxType", AuxList[i].Type.ToString());
                    args.Add("AuxPort", AuxList[i].Port.ToString());
                    args.Add("AuxStatus", AuxList[i].Status.ToString());
                    args.Add("AuxVolume", AuxList[i].Volume.ToString());
                    args.Add("AuxChan", AuxList[i].Chan.ToString());
                    list.Add(args);
                }


                // Chairmen are numbered from 1 in list order. Ndx is this position, not the
                // microphone number.
                int ndx = 0;
                foreach (TmsMicro micro in m_microList)
                {
                    if (micro.IsValid && micro.Chairman)
                    {
                        ndx++;
                        list.Add(EVENT_PRESIDENT, "Ndx", ndx.ToString(), "Number", micro.Number.ToString());
                    }
                }

                foreach (TmsMicro micro in m_microList)
                {
                    string name;
                    if (micro.TalkingInThisMic != null && micro.TalkingInThisMic.Length > 0)
                    {
                        name = micro.TalkingInThisMic;
                    }
                    else
                    {
                        name = "Micro" + micro.Number.ToString();
                    }

                    string command = null;
                    // OFF microphones and any other state add no entry. Only ON, BROKEN and
                    // REQUEST are sent.
                    switch (micro.State)
                    {
                        case TmsMicro.TMSMICRO_STATE.ON:
                            command = (EVENT_MICON);
                            break;
                        case TmsMicro.TMSMICRO_STATE.BROKEN:
                            command = (EVENT_MICBROKEN);
                            break;
                        case TmsMicro.TMSMICRO_STATE.REQUEST:
                            command = (EVENT_MICREQUEST);
                            break;
                    }
                    if (command != null)
                    {
                        list.Add(command, "Micro", micro.Number.ToString(), "Name", name, "StateUpdate", micro.StateUpdate.ToString());
                    }

                    // An empty badge string means no badge. A microphone with a badge gets a
                    // badge-in entry whatever its state.
                    if (micro.BadgeNmbr != "")
                    {
                        list.Add(EVENT_BADGEIN, "Micro", micro.Number.ToString(), "Badge", micro.BadgeNmbr);
                    }
                }

                if (m_channelList != null)
                {
                    // Channel slots stay null until their label reply arrives, so channels not yet
                    // fetched are skipped.
                    foreach (TMSChannel channel in m_channelList)
                    {
                        if (channel != null)
                        {
                            list.Add(EVENT_CHANNELLABEL, "LabelISO", channel.ISOLabel, "Label", channel.Label
                                , "Channel", channel.ID.ToString());
                        }
                    }
                }
                return list;
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.CreateSynchronizeList", ex.ToString());
            }
            return null;
        }

        public virtual void EnableMenu(int menu, bool b_enable)
        {
            try
            {
                // The menu is sent as 2 digits followed by a 1-character enable flag.
                Command2CE(TMS_CMD_ENABLE_MENU + NumberFormat(menu, 2) + (b_enable ? "1" : "0"));
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.EnableMenu", ex.ToString());
            }
        }

        /// <summary>
        /// Change microphone status and switch flag for an event indicating a state has been changed 
        /// </summary>
        /// <param name="number">microphone number</param>
        /// <param name="state">microphone state</param>
        /// <returns>true on success</returns>
        public virtual bool RememberMicrophoneState(int number, TmsMicro.TMSMICRO_STATE state, string micEvent, bool b_checkStateBeforeNotifying)
        {
            try
            {
                // An unknown microphone number returns false without raising an event.
                TmsMicro micro = GetMicro(number);
                if (micro == null)
                {
                    return false;
                }
                return RememberMicrophoneState(micro, state, micEvent, b_checkStateBeforeNotifying);
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.RememberMicrophoneState", ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Change microphone status and switch flag for an event indicating a state has been changed 
        /// </summary>
        /// <param name="micro">microphone</param>
        /// <param name="state">microphone state</param>
        /// <returns>true is microphone has changed</returns>
        public virtual bool RememberMicrophoneState(TmsMicro micro, TmsMicro.TMSMICRO_STATE state, string micEvent, bool b_checkStateBeforeNotifying)
        {
            FlexArgList args = new FlexArgList();

            try
            {
                b_checkStateBeforeNotifying = false;
                if (!b_checkStateBeforeNotifying || state != micro.State)
                {
                    micro.State = state;
                    // StateUpdate is copied from the current TmsParams counter, so viewers can
                    // tell which update a state belongs to.
                    micro.StateUpdate = (m_tmsParams.MicroStateUpdate);
                    string name;
                    // An empty or null spoken name falls back to "Micro" plus the number, the same
                    // rule the synchronize list uses.
                    if (micro.TalkingInThisMic != null && micro.TalkingInThisMic.Length > 0)
                    {
                        name = micro.TalkingInThisMic;
                    }
                    else
                    {
                        name = "Micro" + micro.Number;
                    }
                    args.Add("Name", name);
                    args.Add("Micro", micro.Number.ToString());
                    args.Add("StateUpdate", micro.StateUpdate.ToString());
                    m_iFlexPlugIn.FlexPlugInEvent(this, micEvent, args, "Microphone " + m_micro + " state = " + state.ToString());
                    return true;
                }
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.RememberMicrophoneState", ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Return the command found in a command list according to a command.
        /// </summary>
        /// <param name="command">command</param>
        /// <param name="len">expected command length</param>
        /// <returns>The command or null</returns>
        public string GetCommand(string command, out int len)
        {
            len = 0;
            try
            {
                string cmd = null;
                len = 0;
                // The first listed prefix that the incoming command starts with wins. If one
                // command string is a prefix of another, the order of m_commandInList decides
                // which one is matched.
                for (int i = 0; i < m_commandInList.Count; i++)
                {
                    // The comparison is on the start of the string only. Whatever follows the
                    // header is left for ProcessCommand to parse at offset len.
                    if (command.StartsWith((string)m_commandInList[i]))
                    {
                        cmd = (string)m_commandInList[i];
                        len = cmd.Length;
                        return cmd;
                    }
                }
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.RememberMicrophoneState", ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Process the command located at m_iFlexPlugIn.FlexPlugInCommandIn. 
        /// </summary>
        /// <param name="command">command</param>
        /// <param name="commandLen">expected command length</param>
        /// <returns>True on success</returns>
        protected virtual bool ProcessCommand(string command, int commandLen)
        {
            // Every field offset below is counted from len, the length of the matched header.
            int len;
            int ndx, id, panelId;
            TmsMicro micro;
            FlexArgList args = new FlexArgList();

            try
            {
                string cmd = GetCommand(command, out len);
                // A reply with no known header is not an error; the caller just gets false.
                if (cmd == null || len == 0)
                {
                    return false;
                }

                if (cmd == TMS_CMD_VOTING_MODE_1OF2)
                {
                    VotingModeHasChanged(VOTING_MODE_1OF2);
                }
                else if (cmd == TMS_CMD_VOTING_MODE_1OF3)
                {
                    VotingModeHasChanged(VOTING_MODE_1OF3);
                }
                else if (cmd == TMS_CMD_VOTING_MODE_1OF4)
                {
                    VotingModeHasChanged(VOTING_MODE_1OF4);
                }
                else if (cmd == TMS_CMD_VOTING_MODE_1OF5)
                {
                    VotingModeHasChanged(VOTING_MODE_1OF5);
                }
                else if (cmd == TMS_CMD_REALTIME_VOTING)
                {
                    // One digit follows the header. 1 means realtime; any other digit means not
                    // realtime.
                    bool b_realtime = ((1 == int.Parse(command.Substring(len, 1))) ? true : false);
                    args.Add("IsRealtime", b_realtime.ToString());

                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_VOTINGREALTIME, args, "Voting is " + (b_realtime ? "" : "not") + " realtime.");
                }
                else if (cmd == TMS_CMD_EXECUTE_ACTION)
                {
                    // Action has format xxyzzz xx = Menu, y Enable|Disable control, z..z Control number
                    // The action number is read after the 4 characters following the command header

                    if (command.Length < len + 4 + 3)
                    {
                        m_iFlexPlugIn.FlexPlugInError(this, "Error in FlexPlugInTms command '" + command + "'. Wrong 'action' command formatting.", null);
                    }
                    // Get the action
                    else if (Int32.TryParse(command.Substring(len + 4, 3), out id))
                    {
                        args.Add(new FlexArg("Action", id.ToString()));

                        // Send the event
                        m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_EXECUTE_ACTION, args, "Need to execute an action.");
                    }
                    else
                    {
                        m_iFlexPlugIn.FlexPlugInError(this, "Error in FlexPlugInTms command '" + command + "'. Wrong 'action' command formatting.", null);
                    }
                }
                else if (cmd == TMS_CMD_MICRO_MODE)
                {
                    m_tmsParams.MicroMode = (TMSMICRO_MODE)int.Parse(command.Substring(len, 2));
                    args.Add("MicroMode", m_tmsParams.MicroMode.ToString());
                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_MICMODE, args, "Microphone mode has changed.");
                }
                else if (cmd == TMS_CMD_MIC_ON || cmd == TMS_CMD_MIC_CHAIRMAN_ON)
                {
                    // The microphone number is the 4 digits after the header. An optional name
                    // follows, possibly after a ':', up to commandLen.
                    ndx = len + 4;
                    micro = GetMicro(int.Parse(command.Substring(len, 4)));

                    if (commandLen > ndx)
                    {
                        if (':' == command[ndx]) ndx++;
                        micro.TalkingInThisMic = command.Substring(ndx, commandLen - ndx);
                    }
                    else
                    {
                        micro.TalkingInThisMic = null;
                    }

                    // A name made only of spaces is stored as null, so events fall back to "Micro"
                    // plus the number.
                    if (micro.TalkingInThisMic != null)
                    {
                        micro.TalkingInThisMic = micro.TalkingInThisMic.Trim();
                        if (micro.TalkingInThisMic.Length <= 0)
                        {
                            micro.TalkingInThisMic = null;
                        }
                    }

                    // A chairman-on reply raises the plain mic-on event first, then the chairman
                    // event.
                    RememberMicrophoneState(micro, TmsMicro.TMSMICRO_STATE.ON, EVENT_MICON, true);
                    if (cmd == TMS_CMD_MIC_CHAIRMAN_ON)
                    {
                        RememberMicrophoneState(micro, TmsMicro.TMSMICRO_STATE.ON, EVENT_MICCHAIRMANON, false);
                    }
                }
                else if (cmd == TMS_CMD_MIC_OFF || cmd == TMS_CMD_MIC_CHAIRMAN_OFF)
                {
                    micro = GetMicro(int.Parse(command.Substring(len, 4)));
                    RememberMicrophoneState(micro, TmsMicro.TMSMICRO_STATE.OFF, EVENT_MICOFF, true);
                    if (cmd == TMS_CMD_MIC_CHAIRMAN_OFF)
                    {
                        RememberMicrophoneState(micro, TmsMicro.TMSMICRO_STATE.OFF, EVENT_MICCHAIRMANOFF, false);
                    }
                    // The name is cleared only after the off events, so they still carry the last
                    // speaker's name.
                    micro.TalkingInThisMic = null;
                }
                else if (cmd == TMS_CMD_MIC_REQUEST)
                {
                    micro = GetMicro(int.Parse(command.Substring(len, 4)));
                    RememberMicrophoneState(micro, TmsMicro.TMSMICRO_STATE.REQUEST, EVENT_MICREQUEST, true);
                }
                else if (cmd == TMS_CMD_VOLUME_FLOOR)
                {
                    m_tmsParams.VolumeFloor = int.Parse(command.Substring(len, 2));
                    NotifyVolumes();
                }
                else if (cmd == TMS_CMD_VOLUME_SPEAKERS)
                {
                    m_tmsParams.VolumeSpeakers = int.Parse(command.Substring(len, 2));
                    NotifyVolumes();
                }
                else if (cmd == TMS_CMD_BADGE_IN)
                {
                    // FlexVote cmd
                    int.TryParse(command.Substring(len, 4), out m_micro);
                    // The badge is the 4 characters after the 4-digit microphone number, kept as
                    // text.
                    string badgeNmbr = command.Substring(len + 4, 4);
                    m_microList[m_micro - 1].BadgeNmbr = badgeNmbr;

                    args.Add("Micro", m_micro.ToString());
                    args.Add("Badge", badgeNmbr);
                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_BADGEIN, args, "Badge microphone=" + m_micro + ", badge=" + m_microList[m_micro - 1].BadgeNmbr + " is IN.");
                }
                else if (cmd == TMS_CMD_BADGE_OUT)
                {
                    m_micro = int.Parse(command.Substring(len, 4));
                    // An empty badge is reported as "0000", so the out event always carries a
                    // value. The slot is cleared after the event.
                    if ("" == m_microList[m_micro - 1].BadgeNmbr)
                    {
                        m_microList[m_micro - 1].BadgeNmbr = "0000";
                    }
                    args.Add("Micro", m_micro.ToString());
                    args.Add("Badge", m_microList[m_micro - 1].BadgeNmbr);
                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_BADGEOUT, args, "Badge microphone=" + m_micro + ", badge=" + m_microList[m_micro - 1].BadgeNmbr + " is OUT.");
                    m_microList[m_micro - 1].BadgeNmbr = "";
                }
                else if (cmd == TMS_CMD_BADGE_IN_ID)
                {
                    m_micro = int.Parse(command.Substring(len, 4));
                    args.Add("Micro", m_micro.ToString());
                    // One character after the microphone number is skipped. The badge id is the
                    // next 15 characters.
                    len = len + 5;
                    args.Add("Badge", command.Substring(len, 15));
                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_BADGEIN_ID, args, "Badge microphone=" + m_micro + " is IN.");
                }
                else if (cmd == TMS_CMD_VOTING_AGENDA_OPEN)
                {
                    if (commandLen > len)
                    {
                        args.Add("VotingAgenda", command.Substring(len, commandLen - len));
                    }
                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_VOTINGAGENDAOPEN, args, "Voting agenda is ON.");
                }
                else if (cmd == TMS_CMD_VOTING_AGENDA_CLOSE)
                {
                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_VOTINGAGENDACLOSED, args, "Voting agenda is OFF.");
                }
                else if (cmd == TMS_CMD_VOTING_UNANIMOUS)
                {
                    if (commandLen > len)
                    {
                        args.Add("Result", command.Substring(len, commandLen - len));
                    }
                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_VOTINGAGUNANIMOUS, args, "Unanimous vote.");
                }
                else if (cmd == TMS_CMD_VOTING_AGENDA_ITEM)
                {
                    // Agenda item replies are matched but not handled here; false tells the caller
                    // the reply was not processed.
                    return (false);
                }
                else if (cmd == TMS_CMD_VOTING_SINGLE)
                {
                    // The key follows the 4-digit panel number.
                    string key = command[len + 4].ToString();

                    panelId = int.Parse(command.Substring(len, 4), System.Globalization.NumberStyles.Integer);
                    args.Add("Panel", panelId.ToString());
                    args.Add("Key", key);

                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_VOTINGSINGLE, args, "Vote control " + panelId.ToString() + " has voted " + key + ".");
                }
                else if (cmd == TMS_CMD_VOTING_ALL)
                {
                    // The frame number is 2 digits. Frame f holds microphones 100f + 1 to 100f +
                    // 100, one vote digit each. For example, frame 3 position 0 is microphone 301.
                    int frame = int.Parse(command.Substring(len, 2), System.Globalization.NumberStyles.Integer);
                    for (int i = 0; i < VOTING_MICS_PER_FRAME; i++)
                    {
                        id = ((VOTING_MICS_PER_FRAME * frame) + i);
                        // Frame 40 stops after microphone 4048 (MAX_MICS).
                        if (id >= MAX_MICS) break;
                        // The votes follow the 2-digit frame number and end before the checksum.
                        if (i >= commandLen - (len + 2))
                        {
                            m_iFlexPlugIn.FlexPlugInError(this, "Error in FlexPlugInTms command '" + command + "'. Missing data for command '" + command + "'.", null);
                            return (false);
                        }
                        // Each microphone gets arguments of its own: the host handles an event
                        // after the next ones are raised.
                        args = new FlexArgList(EVENT_VOTINGSINGLE);
                        FlexArg argVoteControl = args.Add("VoteControl", null);
                        FlexArg argOptionID = args.Add("OptionID", null);
                        argVoteControl.Value = (id + 1).ToString();
                        argOptionID.Value = int.Parse(command[len + 2 + i].ToString()).ToString();
                        m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_VOTINGSINGLE, args, "Micro number " + argVoteControl.Value + " has voted " + argOptionID.Value + ".");
                    }
                }
                else if (cmd == TMS_CMD_VOTING_START)
                {
                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_VOTINGSTART, null, "Voting has started.");
                }
                else if (cmd == TMS_CMD_VOTING_STOP)
                {
                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_VOTINGSTOP, null, "Voting has stopped.");
                }
                else if (cmd == TMS_CMD_VOTING_PANEL_KEYHIT)
                {
                    panelId = int.Parse(command.Substring(len, 4), System.Globalization.NumberStyles.Integer);
                    int key;
                    // A key that is not a digit is reported as 0.
                    int.TryParse(command.Substring(len + 4, 1), out key);
                    args.Add("Panel", panelId.ToString());
                    args.Add("Key", key.ToString());

                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_VOTINGPANELKEY, args, "Key '" + key.ToString() + "' on voting panel '" + panelId.ToString() + "' has has been pressed.");
                }
                else if (cmd == TMS_CMD_DCS_MAXCHANNELS)
                {
                    args = new FlexArgList();
                    args.Add("maxNumberOfChannels", command.Substring(len, 2));
                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_MAXCHANNELS, args, "Maximum number of channels received");
                    // A count of 0 leaves the previous channel list in place and fetches no
                    // labels.
                    if (Int32.Parse(command.Substring(len, 2)) > 0)
                    {
                        m_channelList = new TMSChannel[Int32.Parse(command.Substring(len, 2))];
                        // Label 1 is requested after a one-second delay on a separate thread. Each
                        // label reply then requests the next one, so labels are read one at a time
                        // from 1 to the count.
                        Thread Thread1 = new Thread(new ParameterizedThreadStart(ThreadGetChannelLabel));
                        Thread1.Start(1);
                    }
                }
                else if (cmd == TMS_CMD_DCS_CHANNEL_LABEL)
                {
                    args = new FlexArgList();
                    args.Add("Channel", command.Substring(len, 2));
                    args.Add("LabelISO", command.Substring(len + 2, 5));
                    args.Add("Label", command.Substring(len + 7, 10));
                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_CHANNELLABEL, args, "Channel label received");
                    // The layout is channel(2), ISO label(5), label(10). Channel n is stored at
                    // index n - 1.
                    m_channelList[Int32.Parse(command.Substring(len, 2)) - 1] = new TMSChannel(Int32.Parse(command.Substring(len, 2)), command.Substring(len + 2, 5), command.Substring(len + 7, 10));
                    // The next label is requested only while channels remain. For example, with 4
                    // channels the reply for channel 4 ends the chain.
                    if (m_channelList.Length > Int32.Parse(command.Substring(len, 2)))
                    {
                        Thread Thread1 = new Thread(new ParameterizedThreadStart(ThreadGetChannelLabel));
                        Thread1.Start(Int32.Parse(command.Substring(len, 2)) + 1);
                    }
                }
                else if (cmd == TMS_CMD_CHANNEL_INFO)
                {
                    args = new FlexArgList();
                    args.Add("MicrophoneNumber", (Int32.Parse(command.Substring(len, 4))).ToString());
                    args.Add("ChannelStatus", command.Substring(len + 4, 2));
                    // If no fetched channel has the reported number, for example channel 00, the
                    // label is reported as "FLOOR".
                    string chanLabel = "FLOOR";
                    for (int i = 0; i < m_channelList.Length; i++)
                    {
                        if (m_channelList[i] != null && m_channelList[i].ID == Int32.Parse(command.Substring(len + 6, 2)))
                        {
                            chanLabel = m_channelList[i].ISOLabel;
                            break;
                        }
                    }
                    args.Add("ChannelNumber", command.Substring(len + 6, 2));
                    args.Add("ChannelISOLabel", chanLabel.Trim());
                    args.Add("Volume", command.Substring(len + 8, 2));
                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_CHANNEL_INFO, args, "Channel information received");
                }
                else if (cmd == TMS_CMD_SET_CHANNEL_DONE)
                {
                    args = new FlexArgList();
                    args.Add("MicrophoneNumber", (Int32.Parse(command.Substring(len, 4))).ToString());
                    args.Add("ChannelStatus", command.Substring(len + 4, 2));
                    args.Add("ChannelNumber", command.Substring(len + 6, 2));
                    args.Add("Volume", command.Substring(len + 8, 2));
                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_SETCHANNEL, args, "Set Channel done");
                }
                else if (cmd == TMS_CMD_SET_MAX_MIC_UP)
                {
                    m_tmsParams.MaxMicUp = Int32.Parse(command.Substring(len, 2));
                    args = new FlexArgList();
                    args.Add("Number", (Int32.Parse(command.Substring(len, 2))).ToString());
                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_MAXMICUP, args, "Set Max Mic Up");
                }
                else if (cmd == TMS_CMD_SET_MAX_MIC_REQUEST)
                {
                    m_tmsParams.MaxMicRequest = Int32.Parse(command.Substring(len, 3));
                    args = new FlexArgList();
                    args.Add("Number", (Int32.Parse(command.Substring(len, 3))).ToString());
                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_MAXMICREQUEST, args, "Set Max Mic Request");
                }
                else if (cmd == TMS_CMD_MIC_OK)
                {
                    args = new FlexArgList();
                    args.Add("Number", (Int32.Parse(command.Substring(len, 4))).ToString());
                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_MICOK, args, "Mic ok");
                }
                else if (cmd == TMS_CMD_MIC_NOK)
                {
                    args = new FlexArgList();
                    args.Add("Number", (Int32.Parse(command.Substring(len, 4))).ToString());
                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_MICNOK, args, "Mic ok");
                }
                else if (cmd == TMS_CMD_DCS_OK)
                {
                    args = new FlexArgList();
                    args.Add("Number", (Int32.Parse(command.Substring(len, 4))).ToString());
                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_DCSOK, args, "DCS ok");
                }
                else if (cmd == TMS_CMD_DCS_NOK)
                {
                    args = new FlexArgList();
                    args.Add("Number", (Int32.Parse(command.Substring(len, 4))).ToString());
                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_DCSNOK, args, "DCS ok");
                }
                else if (cmd == TMS_CMD_CLEAR_REQUEST)
                {
                    args = new FlexArgList();
                    args.Add("Number", (Int32.Parse(command.Substring(len, 4))).ToString());
                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_CLEARREQUEST, args, "Clear requests");
                }
                else if (cmd == TMS_CMD_PRESIDENT)
                {
                    // The slot index and the microphone number are each 4 digits. TryParse writes
                    // the number straight into the presidents slot. An index outside the array is
                    // ignored without an event.
                    if (m_tmsParams.m_presidents != null && int.TryParse(command.Substring(len, 4), out ndx) && ndx < m_tmsParams.m_presidents.Length && int.TryParse(command.Substring(len + 4, 4), out m_tmsParams.m_presidents[ndx]))
                    {
                        args = new FlexArgList();
                        args.Add("Ndx", ndx.ToString());
                        len = len + 4;
                        args.Add("Number", (m_tmsParams.m_presidents[ndx]).ToString());
                        m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_PRESIDENT, args, "President");
                    }
                }
                else
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.ProcessCommand", ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Wait a second, then request the label of a channel.
        /// </summary>
        /// <param name="arg">Channel number</param>
        private void ThreadGetChannelLabel(object arg)
        {
            // The one-second wait spaces label requests, so each request goes out after the
            // previous reply has been handled.
            Thread.Sleep(1000);
            GetChannelLabel(int.Parse(arg.ToString()));
        }

        /// <summary>
        /// Upload a hashtable in the background
        /// </summary>
        /// <param name="id">Id of the uploader</param>
        /// <param name="hashMatrix">Hash table</param>
        /// <param name="hashTableName">String table name uploaded</param>
        /// <param name="interval">Interval bewteen through upload commands to the plugin</param>
        /// <param name="bgwDoWork">Upload worker</param>
        private void UploadHashTable(string id, FlexPlugInBase hashMatrix, string hashTableName, int interval, System.ComponentModel.DoWorkEventHandler bgwDoWork)
        {
            try
            {
                // Anything that is not a hash matrix, including null, is ignored without an error.
                if (hashMatrix == null || !(hashMatrix is FlexPlugInHashMatrix))
                {
                    return;
                }
                FlexPlugInHashMatrix dataTable = (FlexPlugInHashMatrix)hashMatrix;

                // Each upload runs on its own BackgroundWorker. The worker serializes against
                // other uploads through m_lockUpload.
                BackgroundWorker bgw1 = new BackgroundWorker();
                bgw1.DoWork += new DoWorkEventHandler(bgwDoWork.Invoke);
                bgw1.RunWorkerAsync(new HashTableUpload(id, dataTable, hashTableName, interval));
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.UploadHashtable", ex.ToString());
            }
        }

        /// <summary>
        /// Upload a string hashtable
        /// </summary>
        /// <param name="id">Id of the uploader</param>
        /// <param name="hashMatrix">Hash table</param>
        /// <param name="hashTableName">String table name uploaded</param>
        /// <param name="interval">Interval bewteen through upload commands to the plugin</param>
        public void UploadStringHashTable(string id, FlexPlugInBase hashMatrix, string hashTableName, int interval)
        {
            try
            {
                UploadHashTable(id, hashMatrix, hashTableName, interval, bgwStringUpload_DoWork);
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.UploadStringHashtable", ex.ToString());
            }
        }

        private void bgwStringUpload_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                String Key;
                int iKey;
                String StrMessage;
                // strings args ...
                FlexArgList args = new FlexArgList();
                Hashtable hmap;
                HashTableUpload hash = (HashTableUpload)e.Argument;
                int iID; // language number   

                hmap = hash.HashMatrix.HashTable;
                // String and action uploads share this lock, so only one table is sent at a time.
                // A second upload waits until the running one finishes.
                lock (m_lockUpload)
                {
                    args = new FlexArgList();
                    args.Add("id", hash.ID);
                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_STRING_UPLOAD_START, args, "Starting uploading the hashtable");
                    // Hashtable key order is unspecified, so strings are sent in no particular
                    // order.
                    foreach (String Key2 in hmap.Keys)
                    {
                        Key = Key2;
                        if (Int32.TryParse(Key, out iKey))
                        {
                            // The uploader id is the language number and must parse as an integer.
                            // If it does not, every key reports an error and nothing is sent.
                            if (Int32.TryParse(hash.ID, out iID))
                            {
                                StrMessage = hash.HashMatrix.GetData(hash.HashTableName, Key);
                                UploadString(iKey, iID, StrMessage);
                                // The pause follows each sent string only. Skipped keys add no
                                // delay.
                                Thread.Sleep(hash.Interval);
                            }
                            else
                            {
                                m_iFlexPlugIn.FlexPlugInError(this, "Application error in FlexPlugInTms.bgwStringUpload_DoWork", "Language in the hashtable has to be an integer.");
                            }
                        }
                        else
                        {
                            m_iFlexPlugIn.FlexPlugInError(this, "Application error in FlexPlugInTms.bgwStringUpload_DoWork", "Key in the hashtable has to be an integer.");
                        }
                    }

                    // The stop event reuses the start arguments, so it carries the same id.
                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_STRING_UPLOAD_STOP, args, "Finished uploading the hashtable");
                }
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.bgwStringUpload_DoWork", ex.ToString());
            }
        }

        /// <summary>
        /// Upload an action hashtable
        /// </summary>
        /// <param name="id">Id of the uploader</param>
        /// <param name="hashMatrix">Hash table</param>
        /// <param name="hashTableName">String table name uploaded</param>
        /// <param name="interval">Interval bewteen through upload commands to the plugin</param>
        public void UploadActionHashTable(string id, FlexPlugInBase hashMatrix, string hashTableName, int interval)
        {
            try
            {
                UploadHashTable(id, hashMatrix, hashTableName, interval, bgwActionUpload_DoWork);
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.UploadActionHashTable", ex.ToString());
            }
        }

        private void bgwActionUpload_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                String Key;
                int iKey;
                String StrMessage;
                int actionID;
                // strings args ...
                FlexArgList args = new FlexArgList();
                Hashtable hmap;
                HashTableUpload hash = (HashTableUpload)e.Argument;
                int iID; // control ID  

                hmap = hash.HashMatrix.HashTable;
                lock (m_lockUpload)
                {
                    args = new FlexArgList();
                    args.Add("id", hash.ID);
                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_ACTION_UPLOAD_START, args, "Starting uploading the hashtable");
                    foreach (String Key2 in hmap.Keys)
                    {
                        Key = Key2;
                        if (Int32.TryParse(Key, out iKey))
                        {
                            if (Int32.TryParse(hash.ID, out iID))
                            {
                                // The stored value is the action number and must parse as an
                                // integer.
                                StrMessage = hash.HashMatrix.GetData(hash.HashTableName, Key);
                                if (Int32.TryParse(StrMessage, out actionID))
                                {
                                    // The key is used as the menu and the uploader id as the
                                    // control. Every action is uploaded as enabled.
                                    UploadAction(iKey, iID, true, actionID);
                                    Thread.Sleep(hash.Interval);
                                }
                                else
                                {
                                    m_iFlexPlugIn.FlexPlugInError(this, "Application error in FlexPlugInTms.bgwActionUpload_DoWork", "Action ID in the hashtable has to be an integer.");
                                }
                            }
                            else
                            {
                                m_iFlexPlugIn.FlexPlugInError(this, "Application error in FlexPlugInTms.bgwActionUpload_DoWork", "Control ID in the hashtable has to be an integer.");
                            }
                        }
                        else
                        {
                            m_iFlexPlugIn.FlexPlugInError(this, "Application error in FlexPlugInTms.bgwActionUpload_DoWork", "Key in the hashtable has to be an integer.");
                        }
                    }

                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_ACTION_UPLOAD_STOP, args, "Finished uploading the hashtable");
                }
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.bgwActionUpload_DoWork", ex.ToString());
            }
        }

        /// <summary>
        /// Upload a string to the connected tms device.
        /// </summary>
        /// <param name="key">String key</param>
        /// <param name="language">Language number</param>
        /// <param name="str">String uploaded</param>
        public void UploadString(int key, int language, String str)
        {
            try
            {
                // The fields are key(4), language(2), then the string as given, with no padding or
                // cut.
                Command2CE(TMS_CMD_STRING_UPLOAD.ToString() + NumberFormat(key, 4) + NumberFormat(language, 2) + str);
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.UploadString", ex.ToString());
            }
        }

        /// <summary>
        /// Upload an action to the connected tms device.
        /// </summary>
        /// <param name="menu">Menu number</param>
        /// <param name="control">Control number</param>
        /// <param name="enabled">Control enabled</param>
        /// <param name="action">Action number</param>
        public void UploadAction(int menu, int control, bool enabled, int action)
        {
            try
            {
                // The layout is menu(2), control(2), enabled(1), action(3). For example, menu 1,
                // control 5, enabled, action 12 gives "01"+"05"+"1"+"012".
                string str = TMS_CMD_ACTION_UPLOAD.ToString()
                    + NumberFormat(menu, 2)
                    + NumberFormat(control, 2);
                str += (enabled ? "1" : "0");
                str += NumberFormat(action, 3);
                Command2CE(str);
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.UploadAction", ex.ToString());
            }
        }
    }
}
