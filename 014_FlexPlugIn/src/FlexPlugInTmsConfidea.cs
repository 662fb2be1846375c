using System;
using System.Windows.Forms;
using tccp;
using FlexInterop;

namespace FlexPlugIn
{
    public class FlexPlugInTmsConfidea : FlexPlugInTms, ITCCP, ITCCP_TCP
    {
        // This section describes all the XML TCCP tags used in Confidea

        #region CONSTANTS

        public const string TCCP_TAG_ATTRIBUTE_PROCESS_STATUS = "sta";
        public const string TCCP_TAG_ATTRIBUTE_PROCESS_INTERVAL = "int";
        public const string TCCP_TAG_ATTRIBUTE_UNIT_ID = "id";
        public const string TCCP_TAG_ATTRIBUTE_UNIT_UID = "uid";
        public const string TCCP_TAG_ATTRIBUTE_UNIT_SERIAL = "ser";
        public const string TCCP_TAG_ATTRIBUTE_UNIT_STATUS = "sta";
        public const string TCCP_TAG_ATTRIBUTE_UNIT_RF_STATUS = "rfs";
        public const string TCCP_TAG_ATTRIBUTE_UNIT_BAT_STATUS = "bts";
        public const string TCCP_TAG_ATTRIBUTE_UNIT_VERSION = "wfv";

        public const string TCCP_TAG_ATTRIBUTE_UNIT_MIC_STATUS = "mst";

        public const string TCCP_TAG_ATTRIBUTE_SYSTEM_NAME = "snm";
        public const string TCCP_TAG_ATTRIBUTE_IP_ADDRESS = "ipa";
        public const string TCCP_TAG_ATTRIBUTE_SUBNET_MASK = "sbm";
        public const string TCCP_TAG_ATTRIBUTE_IP_ADDRESS_MODE = "adm";
        public const string TCCP_TAG_ATTRIBUTE_MAC_ADDRESS = "mac";
        public const string TCCP_TAG_ATTRIBUTE_TCP_PORT = "tcp";
        public const string TCCP_TAG_ATTRIBUTE_SERIAL_NR = "ser";
        public const string TCCP_TAG_ATTRIBUTE_MODEL_NAME = "mnm";
        public const string TCCP_TAG_ATTRIBUTE_HARDWARE_VERSION = "hwv";
        public const string TCCP_TAG_ATTRIBUTE_BOOT_VERSION = "btv";
        public const string TCCP_TAG_ATTRIBUTE_FIRMWARE_VERSION = "fwv";
        public const string TCCP_TAG_ATTRIBUTE_FPGA_VERSION = "fpv";
        public const string TCCP_TAG_ATTRIBUTE_RF_HARDWARE1_VERSION = "rh1";
        public const string TCCP_TAG_ATTRIBUTE_RF_HARDWARE2_VERSION = "rh2";
        public const string TCCP_TAG_ATTRIBUTE_RF_SOFTWARE1_VERSION = "rs1";
        public const string TCCP_TAG_ATTRIBUTE_RF_SOFTWARE2_VERSION = "rs2";
        public const string TCCP_TAG_ATTRIBUTE_COUNTRY_REGION = "crg";
        public const string TCCP_TAG_ATTRIBUTE_MAX_ACTIVE_MIC = "mam";
        public const string TCCP_TAG_ATTRIBUTE_MIC_MODE = "mmo";
        public const string TCCP_TAG_ATTRIBUTE_FLOOR_VOLUME = "fvl";
        public const string TCCP_TAG_ATTRIBUTE_INTERPRETER_CHANNELS = "ich";
        public const string TCCP_TAG_ATTRIBUTE_OPERATING_MODE = "omo";
        public const string TCCP_TAG_ATTRIBUTE_RF_ROOM_SIZE = "rfr";
        public const string TCCP_TAG_ATTRIBUTE_RF_FREQ = "rff";
        public const string TCCP_TAG_ATTRIBUTE_GAIN = "mgn";
        public const string TCCP_TAG_ATTRIBUTE_GAIN_REDUCTION = "mgr";

        public const string TCCP_TAG_ATTRIBUTE_OLD_PASSWORD = "opw";
        public const string TCCP_TAG_ATTRIBUTE_NEW_PASSWORD = "npw";
        public const string TCCP_TAG_ATTRIBUTE_CNF_PASSWORD = "cpw";

        public const string TCCP_TAG_ATTRIBUTE_UNITS_INIT = "uin";
        public const string TCCP_TAG_ATTRIBUTE_UNITS_LIST = "uil";

        public const string TCCP_TAG_ATTRIBUTE_CUSTOM_ENCRYPTION_KEY = "cek";
        public const string TCCP_TAG_ATTRIBUTE_ENCRYPTION_KEY = "eky";

        public const string TCCP_TAG_ATTRIBUTE_VO_SECRET = "svt";
        public const string TCCP_TAG_ATTRIBUTE_VO_RT = "rvt";
        public const string TCCP_TAG_ATTRIBUTE_VO_CORRECTION = "cvt";
        public const string TCCP_TAG_ATTRIBUTE_VO_MODE = "mvt";

        public const string TCCP_TAG_ATTRIBUTE_VOTING_ID = "id";
        public const string TCCP_TAG_ATTRIBUTE_VOTING_RIGHT = "vtr";
        public const string TCCP_TAG_ATTRIBUTE_VOTING_CHOICE = "vot";
        public const string TCCP_TAG_ATTRIBUTE_VOTING_RESULTS_V0 = "v_0";
        public const string TCCP_TAG_ATTRIBUTE_VOTING_RESULTS_V1 = "v_1";
        public const string TCCP_TAG_ATTRIBUTE_VOTING_RESULTS_V2 = "v_2";
        public const string TCCP_TAG_ATTRIBUTE_VOTING_RESULTS_V3 = "v_3";
        public const string TCCP_TAG_ATTRIBUTE_VOTING_RESULTS_V4 = "v_4";
        public const string TCCP_TAG_ATTRIBUTE_VOTING_RESULTS_V5 = "v_5";
        public const string TCCP_TAG_ATTRIBUTE_VOTING_RESULTS_VU0 = "vu0";
        public const string TCCP_TAG_ATTRIBUTE_VOTING_RESULTS_VU1 = "vu1";
        public const string TCCP_TAG_ATTRIBUTE_VOTING_RESULTS_VU2 = "vu2";
        public const string TCCP_TAG_ATTRIBUTE_VOTING_RESULTS_VU3 = "vu3";
        public const string TCCP_TAG_ATTRIBUTE_VOTING_RESULTS_VU4 = "vu4";
        public const string TCCP_TAG_ATTRIBUTE_VOTING_RESULTS_VU5 = "vu5";

        public const string TCCP_TAG_ATTRIBUTE_AUX_TYPE = "xio";
        public const string TCCP_TAG_ATTRIBUTE_AUX_PORT = "id";
        public const string TCCP_TAG_ATTRIBUTE_AUX_STATUS = "sta";
        public const string TCCP_TAG_ATTRIBUTE_AUX_VOLUME = "lvl";
        public const string TCCP_TAG_ATTRIBUTE_AUX_CHAN = "chn";


        #endregion // CONSTANTS

        #region TMSCONFIDEA SPECIFIC CONSTANTS

        //
        // Methods
        //

        // Microphones

        public const string WAP_MICROPHONE_STATUS = "fnc_mst";
        public const string ATTRIBUTE_ID = "id";
        public const string ATTRIBUTE_MICROPHONE_STATUS = "mst";

        public const string WAP_REINIT_MANUALLY = "fnc_inm";

        public const string WAP_OPEN_INIT = "fnc_ino";
        public const string WAP_CLOSE_INIT = "fnc_inc";
        public const string WAP_ADD_MIC_TO_CONFIG = "fnc_ida";
        public const string WAP_DELETE_MIC_FROM_CONFIG = "fnc_ind";
        public const string WAP_VOTE_START = "fnc_svo";
        public const string WAP_VOTE_STOP = "fnc_vst";
        public const string WAP_VOTE_CLEAR = "fnc_vcl";
        public const string WAP_PROCCESS_BAT_RF_STATUS = "pro_brf";
        public const string WAP_GET_DEVICE_INFO = "get_dvi";
        public const string WAP_GET_SYSTEM_INFO = "get_ssi";
        public const string WAP_SET_SYSTEM_NAME = "set_snm";
        public const string WAP_SET_IP_CONFIG = "set_ipc";
        public const string WAP_SET_COUNTRY = "set_crg";
        public const string WAP_GET_COUNTRY = "get_crg";
        public const string WAP_SET_PASSWORD = "set_pw";
        public const string WAP_SET_MAXMIC = "set_mam";
        public const string WAP_GET_MAXMIC = "get_mam";
        public const string WAP_SET_MICMODE = "set_mmo";
        public const string WAP_GET_MICMODE = "get_mmo";
        public const string WAP_SET_LIMGAIN = "set_mgn";
        public const string WAP_GET_LIMGAIN = "get_mgn";
        public const string WAP_SET_GAIN_REDUCTION = "set_mgr";
        public const string WAP_GET_GAIN_REDUCTION = "get_mgr";
        public const string WAP_SET_FLOOR_VOLUME = "set_fvl";
        public const string WAP_GET_FLOOR_VOLUME = "get_fvl";
        public const string WAP_SET_INT_CHANNELS = "set_ich";
        public const string WAP_GET_INT_CHANNELS = "get_ich";
        public const string WAP_SET_OPERATING_MODE = "set_omo";
        public const string WAP_GET_OPERATING_MODE = "get_omo";
        public const string WAP_SET_RF_ROOMSIZE = "set_rfr";
        public const string WAP_GET_RF_ROOMSIZE = "get_rfr";
        public const string WAP_SET_RF_FREQ = "set_rff";
        public const string WAP_GET_RF_FREQ = "get_rff";
        public const string WAP_GET_INIT_STATE = "get_ist";
        public const string WAP_SET_CUSTOM_ENCRYPTION_KEY = "set_cek";
        public const string WAP_GET_CUSTOM_ENCRYPTION_KEY = "get_cek";
        public const string WAP_SET_ENCRYPTION_KEY = "set_eky";
        public const string WAP_SET_CHAIRMEN = "set_chm";
        public const string CHAIRMEN_ATTRIBUTE_MODE = "chm";
        public const string WAP_GET_CHAIRMEN = "get_chm";
        public const string WAP_SET_VOTE_OPTIONS = "set_vop";
        public const string WAP_GET_VOTE_OPTIONS = "get_vop";
        public const string WAP_SET_VOTING_RIGHT = "set_vtr";
        public const string WAP_GET_VOTING_RIGHT = "get_vtr";
        public const string WAP_SET_AUX = "set_aux";
        public const string WAP_GET_AUX = "get_aux";
        public const string WAP_GET_ALL_STATUS_INFO = "get_mst";
        public const string WAP_GET_VOTE_STATUS = "get_vst";
        public const string WAP_GET_VOTE_RESULTS = "get_ivt";
        public const string WAP_SET_UNIT_STATUS = "set_ust";
        public const string WAP_SET_BUTTON_STATE = "set_vbs";
        public const string WAP_SET_BUTTON_LEDS = "set_led";

        public const string WAP_EVENT_UNITS = "evt_uts";
        public const string WAP_EVENT_SYSTEM_NAME = "evt_snm";
        public const string WAP_EVENT_IP_CONFIG = "evt_ipc";
        public const string WAP_EVENT_COUNTRY = "evt_crg";
        public const string WAP_EVENT_MAXMIC = "evt_mam";
        public const string WAP_EVENT_MICMODE = "evt_mmo";
        public const string WAP_EVENT_FLOOR_VOLUME = "evt_fvl";
        public const string WAP_EVENT_INT_CHANNELS = "evt_ich";
        public const string WAP_EVENT_OPERATING_MODE = "evt_omo";
        public const string WAP_EVENT_RF_ROOMSIZE = "evt_rfr";
        public const string WAP_EVENT_RF_FREQ = "evt_rff";
        public const string WAP_EVENT_CUSTOM_ENCRYPTION_KEY = "evt_cek";
        public const string WAP_EVENT_MICROPHONE_STATUS = "evt_mst";
        public const string WAP_EVENT_VOTE_BUTTON_PRESSED = "evt_vbp";
        public const string WAP_EVENT_LIMGAIN = "evt_mgn";
        public const string WAP_EVENT_GAIN_REDUCTION = "evt_mgr";
        public const string WAP_EVENT_OPEN_INIT = "evt_ino";
        public const string WAP_EVENT_REOPEN_INIT_MANUALLY = "evt_inm";
        public const string WAP_EVENT_CLOSE_INIT = "evt_inc";
        public const string WAP_EVENT_AUX = "evt_aux";
        public const string WAP_EVENT_VOTE_START = "evt_svo";
        public const string WAP_EVENT_VOTE_STOP = "evt_vst";
        public const string WAP_EVENT_VOTE_CLEAR = "evt_vcl";
        public const string WAP_EVENT_VOTE_OPTIONS = "evt_vop";
        public const string WAP_EVENT_VOTE_INDIVIDUAL = "evt_ivt";
        public const string WAP_EVENT_VOTE_RESULTS = "evt_rvt";

        #endregion /* TMSCONFIDEA SPECIFIC CONSTANTS */

        private TCCP_TCP m_tccp;

        #region Constructor

        /// <summary>
        /// Public constructor.
        /// </summary>
        /// <param name="iFlexPlugIn">
        /// An instance of a FlexPlugIn to enable event handling.
        /// </param>
        /// <param name="parentControl">
        /// The parent control of the plug-in. Cross thread calls should happen using this control's Invoke method.
        /// </param>
        public FlexPlugInTmsConfidea(IFlexPlugIn iFlexPlugIn, Control parentControl)
            : base(iFlexPlugIn, parentControl)
        {
            // The identification starts with empty fields. OnIdentify fills them in when the TCCP
            // layer asks for them.
            m_tccp = new TCCP_TCP(this, this, new TCCPIdentification("", "", "", "", "", ""));
        }

        #endregion // Constructor

        #region FlexPlugInTms

        /// <summary>
        /// Type
        /// </summary>
        /// <returns></returns>
        public override string Type()
        {
            return "confidea";
        }

        /// <summary>
        /// Starts the FlexPlugIn for Tms. Connects to the Dalvator Access Point via 
        /// a TCP/IP connection. The connection settings are provided in the 'config'
        /// parameter, that consists of an IP address followed (optionally) by ':'
        /// and a port number. For example; "192.168.0.10:9000".
        /// </summary>
        /// <param name="config">
        /// Configuration parameters. In this case an IP address and optionally a port number.
        /// </param>
        /// <returns>
        /// True if the plug-in has successfully started, false otherwise.
        /// </returns>
        public override bool Start(string config)
        {
            string ipAddress = "192.168.0.10";
            int ipPort = 9000;

            char[] seperator = { ':' };

            try
            {
                if (config != null)
                {
                    String[] config_array = config.Split(seperator);

                    ipAddress = config_array[0];

                    if (config_array.Length > 1)
                    {
                        int.TryParse(config_array[1], out ipPort);
                    }
                }

                // Returning true only means OpenClient did not throw. The connection is confirmed
                // later through OnState with TCCP_STATE.CONNECTED.
                m_tccp.OpenClient(ipAddress, ipPort);

                return true;
            }
            catch (Exception e)
            {
                // Exceptions are reported to the host and not rethrown. The caller sees only the
                // false result.
                m_iFlexPlugIn.FlexPlugInError(
                    this,
                    "Exception error in FlexPlugInConfidea.Start",
                    e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Stops the FlexPlugIn for Tms. Disconnects from the Dalvator Access Point. 
        /// </summary>
        /// <returns>
        /// True if the plug-in has successfully stopped, false otherwise.
        /// </returns>
        public override bool Stop()
        {
            try
            {
                m_tccp.Close();
                return true;
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError(
                    this,
                    "Exception error in FlexPlugInConfidea.Stop",
                    e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <returns></returns>
        public override bool Dispose()
        {
            // The link is closed with the plug-in, so no TCCP thread outlives its host.
            Stop();
            return true;
        }

        /// <summary>
        /// Enables logging to a debug file.
        /// </summary>
        /// <param name="loggingFile">
        /// The path and file name of the file to be written to.
        /// </param>
        /// <returns>
        /// True if logging is enabled successfully.
        /// </returns>
        public override bool EnableLogging(string loggingFile)
        {
            // Passing null, as DisableLogging does, is how logging is switched off.
            m_tccp.SetLogging(loggingFile);
            return true;
        }

        /// <summary>
        /// Disables logging to a debug file
        /// </summary>
        /// <returns>
        /// True if logging is disabled successfully.
        /// </returns>
        public override bool DisableLogging()
        {
            m_tccp.SetLogging(null);
            return true;
        }

        // P R O P E R T I E S

        /// <summary>
        /// Access to the default floor volume setting of the Confidea.
        /// </summary>
        public override int VolumeFloor
        {
            get
            {
                return m_tmsParams.VolumeFloor;
            }

            set
            {
                // set private parameter "volume floor" within the limits of 0 and 12
                m_tmsParams.VolumeFloor = (value > 12 ? 12 : (value < 0 ? 0 : value));

                // send TCCP command
                m_tccp.SendSET(WAP_SET_FLOOR_VOLUME, 0, new TCCPParamList(TCCP_TAG_ATTRIBUTE_FLOOR_VOLUME, m_tmsParams.VolumeFloor.ToString()));

                // notify volume settings to GUI
                NotifyVolumes();
            }
        }

        /// <summary>
        /// Access to the default speaker volume setting of the Confidea.
        /// </summary>
        public override int VolumeSpeakers
        {
            get
            {
                return m_tmsParams.VolumeSpeakers;
            }

            // The setter is deliberately empty. The stored speaker volume changes only through
            // other code, never through this property.
            set
            {
                // Confidea speaker volume is automatic

            } // set
        }

        /// <summary>
        /// Read or change limiter gain setting
        /// </summary>
        public override int LimiterGain
        {
            get
            {
                return m_tmsParams.LimiterGain;
            }
            set
            {
                // set private parameter "limiter gain" within the limits of 0 and 9
                m_tmsParams.LimiterGain = (value > 9 ? 9 : (value < 0 ? 0 : value));

                // send TCCP command
                m_tccp.SendSET(WAP_SET_LIMGAIN, 0, new TCCPParamList(TCCP_TAG_ATTRIBUTE_GAIN, m_tmsParams.LimiterGain.ToString()));
            }
        }

        /// <summary>
        /// Read or change gain reduction setting
        /// </summary>
        public override int GainReduction
        {
            get
            {
                return m_tmsParams.GainReduction;
            }
            set
            {
                // set private parameter "gain reduction" within the limits of 0 and 9
                m_tmsParams.GainReduction = (value > 9 ? 9 : (value < 0 ? 0 : value));

                // send TCCP command
                m_tccp.SendSET(WAP_SET_GAIN_REDUCTION, 0, new TCCPParamList(TCCP_TAG_ATTRIBUTE_GAIN_REDUCTION, m_tmsParams.GainReduction.ToString()));

            }
        }

        /// <summary>
        /// Read or change RF frequency setting
        /// </summary>
        public override int RfFreq
        {
            get
            {
                return m_tmsParams.RfFreq;
            }
            set
            {
                // set private parameter "RF-frequency" within the limits of 0 and 9
                m_tmsParams.RfFreq = (value > 9 ? 9 : (value < 0 ? 0 : value));

                // send TCCP command
                m_tccp.SendSET(WAP_SET_RF_FREQ, 0, new TCCPParamList(TCCP_TAG_ATTRIBUTE_RF_FREQ, value.ToString()));
            }
        }

        /// <summary>
        /// Read or change RF room size setting
        /// </summary>
        public override int RfRoomSize
        {
            get
            {
                return m_tmsParams.RfRoomSize;
            }
            set
            {
                // set private parameter "RF-room size" within the limits of 0 and 9
                m_tmsParams.RfRoomSize = (value > 9 ? 9 : (value < 0 ? 0 : value));

                // send TCCP command
                m_tccp.SendSET(WAP_SET_RF_ROOMSIZE, 0, new TCCPParamList(TCCP_TAG_ATTRIBUTE_RF_ROOM_SIZE, value.ToString()));
            }
        }

        /// <summary>
        /// Set the maximum number of microphones at one time allowed to be switched 'ON' in standard operating mode.
        /// </summary>
        /// <param name="Number">
        /// The maximum number of microphones that can be switched 'ON' at one time.
        /// </param>
        public override void SetMaxMicUp(int Number)
        {
            // No range check is made here. The MaxMicUp setter sends the same command and clamps
            // to 1 to 9 only for the stored copy.
            m_tccp.SendSET(WAP_SET_MAXMIC, 0, new TCCPParamList(TCCP_TAG_ATTRIBUTE_MAX_ACTIVE_MIC, Number.ToString()));
        }

        /// <summary>
        /// Read or change the number of maximum microphones up. This corresponds with the value
        /// that can be set for the Conference System with the method SetMaxMicUp.
        /// </summary>
        public override int MaxMicUp
        {
            get
            {
                return m_tmsParams.MaxMicUp;
            }
            set
            {
                // set private parameter "max. mics up" within the limits of 1 and 9
                m_tmsParams.MaxMicUp = (value > 9 ? 9 : (value < 1 ? 1 : value));

                // send TCCP command
                m_tccp.SendSET(WAP_SET_MAXMIC, 0, new TCCPParamList(TCCP_TAG_ATTRIBUTE_MAX_ACTIVE_MIC, value.ToString()));
            }
        }

        /// <summary>
        /// Enables specific voting panel vote operations and clears any 
        /// active voting panel vote leds that may be on for vote-specific voting.
        /// </summary>
        /// <param name="id">
        /// Voting panel id. 
        /// If 0, all voting panels are accepted.
        /// </param>
        /// <param name="b_enabled">
        /// True to enable, false to disable.
        /// </param>
        public override void EnableVotingPanel(int id, bool b_enabled)
        {
            try
            {
                // Any id of 0 or below is sent as 0, which addresses every panel.
                if (id <= 0)
                {
                    // means all nodes
                    id = 0;
                }

                // The state values "255" and "0" are sent to the device as given.
                m_tccp.SendSET(
                    WAP_SET_BUTTON_STATE,
                    0,
                    new TCCPParamList("id", id.ToString(),
                    "sta", (b_enabled ? "255" : "0")));
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError(
                    this,
                    "Exception error in FlexPlugInTms.Vote",
                    e.ToString());
            }
        }


        /// <summary>
        /// Confidea has no hardware voting key enabling.
        /// To be used with care:! <paramref name="b_enabled"/> enables or disables all 5 buttons
        /// on a voting panel.
        /// </summary>
        /// <param name="id">
        /// ID of the voting panel whose status is to be changed.
        /// </param>
        /// <param name="b_enabled">
        /// True to set to on, false to set to off
        /// </param>
        public override void EnableVotingPanelKeys(int id, bool b_enabled)
        {
            try
            {
                if (id <= 0)
                {
                    // means all nodes
                    id = 0;
                }

                // This method uses the same command as EnableVotingPanel. Only the enabled state
                // value differs, "31" here instead of "255".
                m_tccp.SendSET(
                    WAP_SET_BUTTON_STATE,
                    0,
                    new TCCPParamList("id", id.ToString(),
                    "sta", (b_enabled ? "31" : "0")));
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError(
                    this,
                    "Exception error in FlexPlugInTms.Vote",
                    e.ToString());
            }
        }

        /// <summary>
        /// Sets the vote hardware status of a voting panel to on or off. When set
        /// to on, the user may press a vote keys as normal, otherwise he cannot.
        /// This is useful is voting panel in some mode, be it standard or vote-specific
        /// operating mode. Voting panels are only available within Conferences, for voting. 
        /// Conference units need not be associated to anything, the system 
        /// takes care of this.
        /// </summary>
        /// <param name="id">
        /// ID of the voting panel.
        /// </param>
        /// <param name="b_on">
        /// True for on, false for off.
        /// </param>
        /// <returns>
        /// True if succeeded, false otherwise.
        /// </returns>
        public override bool SetVotingPanelVote(int id, bool b_on)
        {
            // All five LEDs, l_0 to l_4, receive the same "1" or "0".
            string state = (b_on ? "1" : "0");

            try
            {
                if (id <= 0)
                {
                    // means all nodes
                    id = 0;
                }

                // The result of SendSET is returned as the method result. False is returned only
                // after an exception.
                return m_tccp.SendSET(
                    WAP_SET_BUTTON_LEDS,
                    0,
                    new TCCPParamList("id", id.ToString(),
                    "l_0", state,
                    "l_1", state,
                    "l_2", state,
                    "l_3", state,
                    "l_4", state));
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError(
                    this,
                    "Exception error in FlexPlugInTms.Vote",
                    e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Sets the voting panel led for a certain vote option to on or off. Voting panels
        /// are only available within Conferences, for voting. Conference units need not 
        /// be associated to anything, the system takes care of this.
        /// </summary>
        /// <param name="id">
        /// ID of the voting panel to be addressed.
        /// </param>
        /// <param name="option">
        /// The voting panel led to be addressed.
        /// </param>
        /// <param name="b_on">
        /// True to light up led, false to turn of the led.
        /// </param>
        /// <returns>
        /// True if succeeded, false otherwise.
        /// </returns>
        public override bool SetVotingPanelOption(int id, int option, bool b_on)
        {
            // The LED state "4" differs from the "1" used by SetVotingPanelVote.
            string state = (b_on ? "4" : "0");

            try
            {
                if (id <= 0)
                {
                    // means all nodes
                    id = 0;
                }

                // An option of 0 or below sets all five LEDs. Options 1 to 5 address one LED each.
                if (option <= 0)
                {
                    // means all leds at once
                    return m_tccp.SendSET(
                        WAP_SET_BUTTON_LEDS,
                        0,
                        new TCCPParamList("id", id.ToString(),
                        "l_0", state,
                        "l_1", state,
                        "l_2", state,
                        "l_3", state,
                        "l_4", state));
                }
                else
                {
                    // Options are 1-based, while LED tags are 0-based. For example, option 3 sets
                    // "l_2".
                    option--;

                    return m_tccp.SendSET(
                        WAP_SET_BUTTON_LEDS,
                        0,
                        new TCCPParamList("id", id.ToString(),
                        "l_" + option.ToString(), state));
                }
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError(
                    this,
                    "Exception error in FlexPlugInTms.Vote",
                    e.ToString());
            }
            // False is returned only after an exception.
            return false;
        }

        /// <summary>
        /// Toggles the state of a microphone between 'ON' and 'OFF' with respect to the 'overruleRequest' parameter. 
        /// If overruleRequest is set to true, then the toggle is between 'ON' and 'OFF', otherwise the toggling is done 
        /// between 'REQUEST' and 'OFF'.
        /// </summary>
        /// <param name="id">
        /// If 0, all microphones are selected. Otherwise, the id is interpreted as the sequence number 
        /// of the microphone (1, 2, ... ).
        /// </param>
        /// <param name="micro">
        /// Number of the microphone to switch. Index starts at 1.
        /// </param>
        /// <param name="b_overruleRequest">
        /// If true: toggle microphone between 'ON' and 'OFF'. If false: toggle microphone
        /// between 'REQUEST' and 'OFF'
        /// </param>
        public override void ToggleMicrophone(int id, int micro, bool b_overruleRequest)
        {
            // The "id" parameter is not sent. Only "micro" selects the microphone, and it is sent
            // without mapping 0 or negative values.
            if (b_overruleRequest == true)
            {
                // toggle state between 'ON' and 'OFF'
                m_tccp.SendFNC(
                    WAP_MICROPHONE_STATUS,
                    0,
                    new TCCPParamList("id", micro.ToString(), "mst", 3.ToString()), out _, out _, out _);
            }
            else
            {
                // toggle state between 'REQUEST' and 'OFF'
                m_tccp.SendFNC(
                    WAP_MICROPHONE_STATUS,
                    0,
                    new TCCPParamList("id", micro.ToString(), "mst", 4.ToString()), out _, out _, out _);
            }
        }

        /// <summary>
        /// Sets the state of one or more microphones to 'ON' or 'OFF'.
        /// </summary>
        /// <param name="id">
        /// Specifies the ID of the voting panel to switch
        /// </param>
        /// <param name="micro">
        /// 0 for all microphones or 1-999 for specific microphone.
        /// </param>
        /// <param name="b_on">
        /// True for setting microphone(s) 'ON', false for setting microphone(s) 'OFF'.
        /// </param>
        public override void SwitchMicrophone(int id, int micro, bool b_on)
        {
            // Negative numbers are sent as 0, which addresses all microphones. The "id" parameter
            // is not used.
            if (micro <= 0)
            {
                // means all microphones at once
                micro = 0;
            }
            // The state value is 1 for on and 0 for off, the same codes the events report as ON
            // and OFF.
            m_tccp.SendFNC(
                WAP_MICROPHONE_STATUS,
                0,
                new TCCPParamList("id", micro.ToString(), "mst", (b_on ? 1 : 0).ToString()), out _, out _, out _);
        }


        /// <summary>
        /// Sets the indicative state of specified language button(s) on voting panels.
        /// </summary>
        /// <param name="id">
        /// Specifies the ID of the voting panel whose status is to be changed.
        /// </param>
        /// <param name="b_on">
        /// True to set to on, false to set to off
        /// </param>
        public override void Localize(int id, bool b_on)
        {
            // Any id of 0 or below is sent as 0, which addresses all panels.
            if (id <= 0)
            {
                // means all nodes
                id = 0;
            }

            string state = (b_on ? "4" : "0");
            TCCPParamList paramList = new TCCPParamList(
                "id", id.ToString(),
                "l_0", state,
                "l_1", state,
                "l_2", state,
                "l_3", state,
                "l_4", state);

            // Besides the five vote LEDs, the lm0 to lm2 and lr0 to lr1 LEDs are set to the same
            // state, all in one command.
            paramList.Add("lm0", state);
            paramList.Add("lm1", state);
            paramList.Add("lm2", state);
            paramList.Add("lr0", state);
            paramList.Add("lr1", state);
            m_tccp.SendSET(WAP_SET_BUTTON_LEDS, 0, paramList);
        }

        /// <summary>
        /// Sets the mode of the microphones.
        /// </summary>
        /// <param name="mode">
        /// A string containing 'DIRECT', 'REQUEST' or 'DECISION'
        /// </param>
        public override bool SetMicrophoneMode(string mode)
        {
            TMSMICRO_MODE micromode;

            // decode mode string and change micromode
            if (IsMicroModeDefined(mode))
            {
                micromode = (TMSMICRO_MODE)Enum.Parse(typeof(TMSMICRO_MODE), mode, true);
            }
            else
            {
                // Any unknown name selects DIRECT, so the command is always sent with some mode.
                micromode = TMSMICRO_MODE.DIRECT;
            }

            // send TCCP command
            m_tccp.SendSET(WAP_SET_MICMODE, 0, new TCCPParamList(TCCP_TAG_ATTRIBUTE_MIC_MODE, ((int)micromode).ToString()));

            // Always returns true. The stored mode changes only when the device reports it back
            // through the mic-mode event.
            return true;
        }

        /// <summary>
        /// Change the current microphone mode by stepping one mode up or down.
        /// </summary>
        /// <param name="change">
        /// Mode change direction.
        /// Pass negative value (-1) to step one mode down or positive value (+1) to step one mode up
        /// </param>
        public override void ChangeMicrophoneMode(int change)
        {
            // The step starts from the last mode the device reported, not from a pending request.
            int mode = (int)m_tmsParams.MicroMode + change;

            // The result is kept within 0 to LAST_ENUM_VALUE_CHECK - 1. Stepping past either end stays
            // at that end.
            if (mode < 0)
            {
                mode = 0;
            }
            if (mode >= (int)TMSMICRO_MODE.LAST_ENUM_VALUE_CHECK)
            {
                mode = (int)TMSMICRO_MODE.LAST_ENUM_VALUE_CHECK - 1;
            }

            // The mode is passed by name, so SetMicrophoneMode finds it through IsMicroModeDefined and
            // never falls back to DIRECT.
            SetMicrophoneMode(((TMSMICRO_MODE)mode).ToString());
        }




        /// <summary>
        /// Clears requests for the speak on the conference system for a specific microphone. 
        /// </summary>
        /// <param name="Number">
        /// The number of the microphone associated with the user who has requested. 
        /// </param>
        public override void ClearRequest(int Number)
        {
            // Status code 2 is used to clear a single request. The events report the same number
            // as REQUEST.
            m_tccp.SendFNC(
                WAP_MICROPHONE_STATUS,
                0,
                new TCCPParamList("id", Number.ToString(), "mst", 2.ToString()), out _, out _, out _);
        }

        /// <summary>
        /// Clears requests for the speak on the conference system for all microphones.
        /// </summary>
        public override void ClearAllRequests()
        {
            // Id "0" addresses all microphones with code 5.
            m_tccp.SendFNC(
                WAP_MICROPHONE_STATUS,
                0,
                new TCCPParamList("id", "0", "mst", 5.ToString()), out _, out _, out _);
        }

        /// <summary>
        /// Closes down all on-switched microphones. Depending on operating mode, this may involve one or more 
        /// microphones. Presidents may or may not be excluded from this request depending on the operating mode.
        /// </summary>
        public override void ClearAllONs(bool b_presidentsAlso)
        {
            // Code 6 includes the presidents' microphones and code 7 excludes them.
            if (b_presidentsAlso == true)
            {
                // also switch off all microphones of presidents
                m_tccp.SendFNC(
                    WAP_MICROPHONE_STATUS,
                    0,
                    new TCCPParamList("id", "0", "mst", 6.ToString()), out _, out _, out _);
            }
            else
            {
                // except microphones of presidents
                m_tccp.SendFNC(
                    WAP_MICROPHONE_STATUS,
                    0,
                    new TCCPParamList("id", "0", "mst", 7.ToString()), out _, out _, out _);
            }
        }

        /// <summary>
        /// Adds a specific microphone to the list of chairmen allowed to manage the chair.
        /// </summary>
        /// <param name="Number">
        /// The number of the microphone.
        /// </param>
        /// <returns>
        /// True if the call has successfully been made, false otherwise.
        /// </returns>
        public override bool AddChairmen(int Number)
        {
            // Chairmen mode "1" adds the microphone given by "id".
            m_tccp.SendSET(
                WAP_SET_CHAIRMEN,
                0,
                new TCCPParamList(
                    "id", Number.ToString(),
                    CHAIRMEN_ATTRIBUTE_MODE, "1"));

            // Always returns true. The send result is not checked.
            return true;
        }

        /// <summary>
        /// Removes a specific microphone to the list of chairmen that are able to manage the chair.
        /// </summary>
        /// <param name="Number">
        /// The number of the microphone.
        /// </param>
        /// <returns>
        /// True if the call has successfully been made, false otherwise.
        /// </returns>
        public override bool RemoveChairmen(int Number)
        {
            // Chairmen mode "2" removes the microphone given by "id".
            m_tccp.SendSET(
                WAP_SET_CHAIRMEN,
                0,
                new TCCPParamList(
                    "id", Number.ToString(),
                    CHAIRMEN_ATTRIBUTE_MODE, "2"));

            return true;
        }

        /// <summary>
        /// Removes all current chairmen.
        /// </summary>
        /// <returns>
        /// True if the call has successfully been made, false otherwise.
        /// </returns>
        public override bool RemoveAllChairmen()
        {
            // Chairmen mode "0" is sent without an id and clears all chairmen.
            m_tccp.SendSET(
                WAP_SET_CHAIRMEN,
                0,
                new TCCPParamList(
                    CHAIRMEN_ATTRIBUTE_MODE, "0"));

            return true;
        }


        /// <summary>
        /// Opens initialisation on the conference system. This command provides the plug-in 
        /// with the ability to send back the current microphone configuration (even when disconnected).
        /// </summary>
        public override void OpenInit()
        {
            // The command is sent with an empty parameter list. The device's answer arrives as
            // evt_ino and is handled in OnEvent.
            m_tccp.SendFNC(WAP_OPEN_INIT, 0, new TCCPParamList(), out _, out _, out _);
        }


        /// <summary>
        /// Manually reinitializes the conference units on the conference system. The old units will 
        /// be replaced by the discovered ones according to whether they form a part of the current 
        /// active configuration or not.
        /// </summary>
        public override void ReInitManually()
        {
            m_tccp.SendFNC(WAP_REINIT_MANUALLY, 0, new TCCPParamList(), out _, out _, out _);
        }

        /// <summary>
        /// Closes down the active microphone configuration that is currently initialized. 
        /// </summary>
        public override void CloseInit()
        {
            m_tccp.SendFNC(WAP_CLOSE_INIT, 0, new TCCPParamList(), out _, out _, out _);
        }


        #endregion // FlexPlugInTms

        #region ITCCP

        /// <summary>
        /// Reports connection changes to the host. TRYING2CONNECT is reported as EVENT_DISCONNECTED
        /// because the link is not usable yet.
        /// </summary>
        public bool OnState(TCCP tccp, TCCP_STATE state)
        {
            switch (state)
            {
                case TCCP_STATE.TRYING2CONNECT:
                    m_iFlexPlugIn.FlexPlugInEvent(
                        this, EVENT_DISCONNECTED, null,
                        "TCCP connection: trying to connect to the Confidea Access Point.");
                    break;

                case TCCP_STATE.DISCONNECTED:
                    m_iFlexPlugIn.FlexPlugInEvent(
                        this, EVENT_DISCONNECTED, null,
                        "TCCP connection: disconnected from the Confidea Access Point.");
                    break;

                case TCCP_STATE.CONNECTED:
                    m_iFlexPlugIn.FlexPlugInEvent(
                        this, EVENT_CONNECTED, null,
                        "TCCP connection: connected to the Confidea Access Point.");

                    // when connected, get basic system info from Confidea and register for updates

                    // start process to get status of microphones, battery etc.
                    StartProcBatRfStatus(5);

                    // get device info
                    GetDeviceInfo();

                    // get system info
                    GetSystemInfo();

                    // get microphone mode from Confidea
                    GetMicrophoneMode();

                    // get floor volume from Confidea
                    GetVolumeFloor();

                    // get maximum microphones
                    GetMaxMicUp();

                    // get limiter gain from Confidea
                    GetLimiterGain();

                    // get gain reduction
                    GetGainReduction();

                    // get RF frequency from system
                    GetRfFreq();

                    // get RF room size frm system
                    GetRfRoomSize();

                    break;
            }
            return true;
        }

        public void OnError(TCCP tccp, Guid guid, string error)
        {
            OnError(tccp, error);
        }

        public void OnError(TCCP tccp, Guid guid, string error, Exception exc)
        {
            OnError(tccp, error + ": " + exc.Message);
        }

        public void OnError(TCCP tccp, string error)
        {
            m_iFlexPlugIn.FlexPlugInError(this, "Error in TCCP", error);
        }

        public void OnError(TCCP tccp, Exception exc)
        {

            // Only the exception message is passed to the host, not the stack trace.
            m_iFlexPlugIn.FlexPlugInError(this, "Exception error in TCCP", exc.Message);
        }

        public void OnTrace(TCCP tccp, string trace)
        {
            m_iFlexPlugIn.FlexPlugInEvent(this, "trace", null, trace);
        }

        /// <summary>
        /// Maps a boolean outcome onto the TCCP state pair: "0" with "All went well." for success,
        /// "-1" with "Error." for failure. The same boolean is returned so callers can return the
        /// result directly.
        /// </summary>
        bool StateInfo(out string state, out string stateInfo, bool b_ok)
        {
            state = (b_ok == true ? "0" : "-1");
            stateInfo = (b_ok == true ? "All went well." : "Error.");
            return b_ok;
        }

        public bool OnIdentify(TCCP tccp, TCCPIdentification idy, out string state, out string stateInfo)
        {
            // These values are returned to the peer as this plug-in's identity.
            idy.Name = "TMS Confidea plugin";
            idy.Info = "TMS Confidea plugin";
            idy.Type = "FlexPlugInTmsConfidea";
            idy.VER = "1.01";
            idy.VAP = "1.01";
            idy.VPR = "1.01";

            return StateInfo(out state, out stateInfo, true);
        }

        public bool OnHelp(TCCP tccp, out string help, out string state, out string stateInfo)
        {
            help = "The TMS Confidea plugin is a class derived from the FlexPlugInTms class. It's main purpose is " +
                    "to provide a software interface to the Dalvator Confidea Access Point. It does not provide any ";

            return StateInfo(out state, out stateInfo, true);
        }

        public bool OnConnect(TCCP tccp, TCCPIdentification idy, out string state, out string stateInfo)
        {
            // The status process is restarted with interval 5 when the peer connects.
            StartProcBatRfStatus(5);
            // heeft niks te maken met het starten van een meeting
            return StateInfo(out state, out stateInfo, true);
        }

        public bool OnCall(TCCP tccp, string name, TCCPParamList paramList)
        {
            // Calls, functions, processes, sets and gets coming from the peer are not served. They
            // report failure or "-1" states.
            return false;
        }


        public bool OnFunction(
            TCCP tccp,
            string name,
            TCCPParamList paramListIn,
            out TCCPParamList paramListOut,
            out string state,
            out string stateInfo)
        {
            paramListOut = null;
            return StateInfo(out state, out stateInfo, false);
        }

        public bool OnProcess(
            TCCP tccp,
            string name,
            TCCPParamList paramListIn,
            out TCCPParamList paramListOut,
            out string state,
            out string stateInfo)
        {
            paramListOut = null;
            return StateInfo(out state, out stateInfo, false);
        }

        public bool OnSet(
            TCCP tccp,
            string name,
            TCCPParamList propertyList)
        {
            return false;
        }

        public bool OnGet(
            TCCP tccp,
            string name,
            TCCPParamList propertyListIn,
            out TCCPParamList propertyListOut,
            out string state,
            out string stateInfo)
        {
            propertyListOut = null;
            return StateInfo(out state, out stateInfo, false);
        }

        public bool OnEvent(
            TCCP tccp,
            string name,
            TCCPParamList paramList)
        {
            // hier worden vanuit de Confidea box de events naar de FlexPlugIn gestuurd
            int id = 0;
            int micro = 0;
            int voice = 0;
            int limGain;
            int rfFreq;
            int maxMicUp;
            int volFloor;

            // create a Flex ArgList to be filled with new-event data
            FlexArgList flexArgList = new FlexArgList();

            // Events from the access point are dispatched by their TCCP name. Names not listed
            // here are ignored. The method always returns false whatever the event was.
            switch (name)
            {
                case WAP_EVENT_UNITS:
                    // Find the ID from the list and update the corresponding data
                    int.TryParse(paramList["id"] != null ? paramList["id"].Value : "0", out id);
                    TmsMicro micro_event_units = GetMicro(id);
                    if (micro_event_units != null)
                    {
                        int.TryParse(
                            (paramList["sta"] != null ? paramList["sta"].Value : "0"), out voice);
                        // The unit status, chairman flag and battery status all reuse the scratch
                        // variable "voice". Each TryParse overwrites it, so every read must
                        // directly follow its own parse.
                        micro_event_units.UnitStatus = (short)voice;
                        micro_event_units.UnitId = (paramList[TCCP_TAG_ATTRIBUTE_UNIT_UID] != null ?
                            paramList[TCCP_TAG_ATTRIBUTE_UNIT_UID].Value : "0");
                        // "mst" is parsed here but acted on only after all unit fields are stored.
                        // That way a state-change notification already carries the new RF, battery
                        // and version data.
                        int.TryParse(
                            (paramList["mst"] != null ? paramList["mst"].Value : "0"), out micro);

                        // get chairman info from this unit
                        int.TryParse(
                            (paramList[CHAIRMEN_ATTRIBUTE_MODE] != null ? paramList[CHAIRMEN_ATTRIBUTE_MODE].Value : "0"), out voice);
                        // Only the exact value 1 marks a chairman. A missing attribute, or any
                        // other number, clears the flag.
                        micro_event_units.Chairman = (voice == 1 ? true : false);

                        // get rf status
                        float floatRF;
                        // RF status is kept as a float, so fractional readings such as "2.5"
                        // survive. Input that cannot be parsed becomes 0.
                        float.TryParse((paramList[TCCP_TAG_ATTRIBUTE_UNIT_RF_STATUS] != null ?
                            paramList[TCCP_TAG_ATTRIBUTE_UNIT_RF_STATUS].Value : "0"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out floatRF);
                        micro_event_units.RfStatus = floatRF;

                        // get battery status
                        int.TryParse(
                            (paramList[TCCP_TAG_ATTRIBUTE_UNIT_BAT_STATUS] != null ?
                            paramList[TCCP_TAG_ATTRIBUTE_UNIT_BAT_STATUS].Value : "0"), out voice);
                        micro_event_units.BatteryStatus = voice;

                        // get serial number
                        micro_event_units.SerialNumber = (paramList["ser"] != null ? paramList["ser"].Value : "0");

                        // get firmware version
                        micro_event_units.FirmwareVersion = (paramList[TCCP_TAG_ATTRIBUTE_UNIT_VERSION] != null ?
                            paramList[TCCP_TAG_ATTRIBUTE_UNIT_VERSION].Value : "0");



                        // look if we have a changed state of the microphone,
                        // otherwise notify the updated unit data
                        switch (micro)
                        {
                            case 0: // TCCP_ATTRIBUTE_VALUE_MICROPHONE_STATUS_VALUE_OFF:
                                if (micro_event_units.State != TmsMicro.TMSMICRO_STATE.OFF)
                                {
                                    RememberMicrophoneState(id, TmsMicro.TMSMICRO_STATE.OFF, EVENT_MICOFF, true);
                                }
                                else
                                {
                                    NotifyUnits(micro_event_units);
                                }
                                break;

                            case 1: // TCCP_ATTRIBUTE_VALUE_MICROPHONE_STATUS_VALUE_ON:
                                if (micro_event_units.State != TmsMicro.TMSMICRO_STATE.ON)
                                {
                                    RememberMicrophoneState(id, TmsMicro.TMSMICRO_STATE.ON, EVENT_MICON, true);
                                }
                                else
                                {
                                    NotifyUnits(micro_event_units);
                                }
                                break;

                            case 2: // TCCP_ATTRIBUTE_VALUE_MICROPHONE_STATUS_VALUE_REQ:
                                if (micro_event_units.State != TmsMicro.TMSMICRO_STATE.REQUEST)
                                {
                                    RememberMicrophoneState(id, TmsMicro.TMSMICRO_STATE.REQUEST, EVENT_MICREQUEST, true);
                                }
                                else
                                {
                                    NotifyUnits(micro_event_units);
                                }
                                break;

                            // Any status code other than 0, 1 or 2 leaves the stored state as it
                            // is. The unit data is re-notified only while the microphone is stored
                            // as OFF.
                            default:
                                if (micro_event_units.State == TmsMicro.TMSMICRO_STATE.OFF)
                                {
                                    NotifyUnits(micro_event_units);
                                }
                                break;
                        }
                    }
                    break;

                case WAP_EVENT_MICROPHONE_STATUS:
                    // Find the ID from the list and update the corresponding data
                    int.TryParse(
                        (paramList["id"] != null ? paramList["id"].Value : "0"), out id);
                    int.TryParse(
                        (paramList["mst"] != null ? paramList["mst"].Value : "0"), out micro);

                    // Unlike the unit event, this path raises the state event even when the state
                    // is unchanged. Codes other than 0, 1 and 2 are ignored.
                    switch (micro)
                    {
                        case 0: // TCCP_ATTRIBUTE_VALUE_MICROPHONE_STATUS_VALUE_OFF:
                            // the microphone was switched off
                            RememberMicrophoneState(id, TmsMicro.TMSMICRO_STATE.OFF, EVENT_MICOFF, true);
                            break;

                        case 1: // TCCP_ATTRIBUTE_VALUE_MICROPHONE_STATUS_VALUE_ON:
                            // the microphone was switched on
                            RememberMicrophoneState(id, TmsMicro.TMSMICRO_STATE.ON, EVENT_MICON, true);
                            break;

                        case 2: // TCCP_ATTRIBUTE_VALUE_MICROPHONE_STATUS_VALUE_REQ:
                            // this microphone was requested by a user
                            RememberMicrophoneState(id, TmsMicro.TMSMICRO_STATE.REQUEST, EVENT_MICREQUEST, true);
                            break;
                    }
                    break;

                case WAP_EVENT_VOTE_BUTTON_PRESSED:
                    // Find the ID from the list and update the corresponding data
                    int.TryParse(
                        (paramList["id"] != null ? paramList["id"].Value : "0"), out id);
                    int.TryParse(
                        (paramList[TCCP_TAG_ATTRIBUTE_VOTING_CHOICE] != null ?
                        paramList[TCCP_TAG_ATTRIBUTE_VOTING_CHOICE].Value : "0"), out voice);
                    // The panel and key are passed on as the raw numbers received. A missing
                    // attribute shows up as "0".
                    flexArgList["Panel"] = id.ToString();
                    flexArgList["Key"] = voice.ToString();
                    m_iFlexPlugIn.FlexPlugInEvent(
                        this,
                        EVENT_VOTINGPANELKEY,
                        flexArgList,
                        "Key '" + voice.ToString() + "' on voting panel '" + id.ToString() + "' has has been pressed.");

                    break;

                case WAP_EVENT_MICMODE:
                    int.TryParse(
                        (paramList[TCCP_TAG_ATTRIBUTE_MIC_MODE] != null ?
                        paramList[TCCP_TAG_ATTRIBUTE_MIC_MODE].Value : "0"), out voice);
                    // The number is cast straight to TMSMICRO_MODE without a range check. A
                    // missing attribute gives mode 0.
                    m_tmsParams.MicroMode = (TMSMICRO_MODE)voice;
                    NotifyMicMode();
                    break;

                case WAP_EVENT_FLOOR_VOLUME:
                    int.TryParse(
                        (paramList[TCCP_TAG_ATTRIBUTE_FLOOR_VOLUME] != null ?
                        paramList[TCCP_TAG_ATTRIBUTE_FLOOR_VOLUME].Value : "0"), out volFloor);
                    // Floor volume is kept within 0 to 12. For example, 15 is stored as 12 and -3
                    // is stored as 0.
                    m_tmsParams.VolumeFloor = (volFloor > 12 ? 12 : (volFloor < 0 ? 0 : volFloor));
                    NotifyVolumes();
                    break;

                case WAP_EVENT_MAXMIC:
                    int.TryParse(
                        (paramList[TCCP_TAG_ATTRIBUTE_MAX_ACTIVE_MIC] != null ?
                        paramList[TCCP_TAG_ATTRIBUTE_MAX_ACTIVE_MIC].Value : "0"), out maxMicUp);
                    // At least one microphone is always allowed, so 0, a missing value or an
                    // unparsable value is stored as 1. Values above 9 are stored as 9.
                    m_tmsParams.MaxMicUp = (maxMicUp > 9 ? 9 : (maxMicUp < 1 ? 1 : maxMicUp));
                    NotifyMaxMicUp();
                    break;

                case WAP_EVENT_LIMGAIN:
                    int.TryParse(
                        (paramList[TCCP_TAG_ATTRIBUTE_GAIN] != null ?
                        paramList[TCCP_TAG_ATTRIBUTE_GAIN].Value : "0"), out limGain);
                    // The lower bound here is 1. A missing or zero gain from the device is
                    // therefore stored as 1.
                    m_tmsParams.LimiterGain = (limGain > 9 ? 9 : (limGain < 1 ? 1 : limGain));
                    NotifyLimiterGain();
                    break;

                case WAP_EVENT_GAIN_REDUCTION:
                    int.TryParse(
                        (paramList[TCCP_TAG_ATTRIBUTE_GAIN_REDUCTION] != null ?
                        paramList[TCCP_TAG_ATTRIBUTE_GAIN_REDUCTION].Value : "0"), out limGain);
                    m_tmsParams.GainReduction = (limGain > 9 ? 9 : (limGain < 1 ? 1 : limGain));
                    NotifyGainReduction();
                    break;

                case WAP_EVENT_RF_FREQ:
                    int.TryParse(
                        (paramList[TCCP_TAG_ATTRIBUTE_RF_FREQ] != null ?
                        paramList[TCCP_TAG_ATTRIBUTE_RF_FREQ].Value : "0"), out rfFreq);
                    // The frequency received from the device is stored within 0 to 99. For
                    // example, 120 is stored as 99.
                    m_tmsParams.RfFreq = (rfFreq > 99 ? 99 : (rfFreq < 0 ? 0 : rfFreq));
                    NotifyRfFreq();
                    break;

                case WAP_EVENT_RF_ROOMSIZE:
                    int.TryParse(
                        (paramList[TCCP_TAG_ATTRIBUTE_RF_ROOM_SIZE] != null ?
                        paramList[TCCP_TAG_ATTRIBUTE_RF_ROOM_SIZE].Value : "0"), out rfFreq);
                    m_tmsParams.RfRoomSize = (rfFreq > 9 ? 9 : (rfFreq < 0 ? 0 : rfFreq));
                    NotifyRfRoomSize();
                    break;

                // The "id" attribute is used as the index into AuxList. Out-of-range ids are
                // dropped before any entry is touched.
                case WAP_EVENT_AUX:
                    int.TryParse(
                        (paramList["id"] != null ? paramList["id"].Value : "0"), out micro);

                    if (!IsAuxIndex(micro))
                    {
                        break;
                    }

                    int.TryParse(
                        (paramList[TCCP_TAG_ATTRIBUTE_AUX_TYPE] != null ?
                        paramList[TCCP_TAG_ATTRIBUTE_AUX_TYPE].Value : "0"), out rfFreq);
                    // "rfFreq" is reused here only as a scratch integer for each aux field in
                    // turn.
                    AuxList[micro].Type = rfFreq;

                    // Port is read from the same "id" attribute that selected the list entry, so
                    // Port always equals the index.
                    int.TryParse(
                        (paramList["id"] != null ? paramList["id"].Value : "0"), out rfFreq);
                    AuxList[micro].Port = rfFreq;

                    int.TryParse(
                        (paramList["sta"] != null ? paramList["sta"].Value : "0"), out rfFreq);
                    AuxList[micro].Status = rfFreq;

                    int.TryParse(
                        (paramList[TCCP_TAG_ATTRIBUTE_AUX_VOLUME] != null ?
                        paramList[TCCP_TAG_ATTRIBUTE_AUX_VOLUME].Value : "0"), out rfFreq);
                    AuxList[micro].Volume = rfFreq;

                    int.TryParse(
                        (paramList[TCCP_TAG_ATTRIBUTE_AUX_CHAN] != null ?
                        paramList[TCCP_TAG_ATTRIBUTE_AUX_CHAN].Value : "0"), out rfFreq);
                    AuxList[micro].Chan = rfFreq;

                    NotifyAux(micro);
                    break;

                case WAP_EVENT_OPEN_INIT:
                    NotifyOpenInit();
                    break;

                case WAP_EVENT_REOPEN_INIT_MANUALLY:
                    NotifyReOpenInitManually();
                    break;

                case WAP_EVENT_CLOSE_INIT:
                    NotifyCloseInit();
                    break;
            }
            // The result is false even for handled events.
            return false;
        }

        public bool OnMessage(TCCP tccp, string text)
        {
            m_iFlexPlugIn.FlexPlugInEvent(this, "message", null, text);

            return true;
        }

        public void IsConnected(bool b_connected)
        {
        }
        #endregion // ITCCP

        #region Command Extensions
        /// <summary>
        /// Guards every AuxList index taken from device data. A null list, a negative index or an
        /// index past the end all give false.
        /// </summary>
        private bool IsAuxIndex(int index)
        {
            return AuxList != null
                && index >= 0
                && index < ((System.Collections.ICollection)AuxList).Count;
        }

        /// <summary>
        /// Sending "sta" = "1" starts the periodic status process on the device. "Timeout" is sent
        /// as the interval attribute.
        /// </summary>
        private void StartProcBatRfStatus(int Timeout)
        {
            m_tccp.SendPRO(
                    WAP_PROCCESS_BAT_RF_STATUS,
                    0,
                    new TCCPParamList("sta", "1", TCCP_TAG_ATTRIBUTE_PROCESS_INTERVAL, Timeout.ToString()), out _, out _, out _);
        }

        private void StopProcBatRfStatus()
        {
            // Sending "sta" = "0" with interval 0 stops the process.
            m_tccp.SendPRO(
                    WAP_PROCCESS_BAT_RF_STATUS,
                    0,
                    new TCCPParamList("sta", "0", TCCP_TAG_ATTRIBUTE_PROCESS_INTERVAL, "0"), out _, out _, out _);
        }

        private void GetDeviceInfo()
        {
            TCCPParamList pList;
            string state;
            string stateInfo;

            // SendGET blocks until the reply arrives. Fields are stored only on success, and a
            // missing tag stores "".
            if (m_tccp.SendGET(
                WAP_GET_DEVICE_INFO,
                0,
                new TCCPParamList(),
                out pList,
                out state,
                out stateInfo) == true)
            {
                // all went well
                // store retrieved settings
                m_tmsParams.CpuName = (pList[TCCP_TAG_ATTRIBUTE_SYSTEM_NAME] != null ?
                    pList[TCCP_TAG_ATTRIBUTE_SYSTEM_NAME].Value : "");

                m_tmsParams.CpuIpAddress = (pList[TCCP_TAG_ATTRIBUTE_IP_ADDRESS] != null ?
                    pList[TCCP_TAG_ATTRIBUTE_IP_ADDRESS].Value : "");

                m_tmsParams.CpuSubnetMask = (pList[TCCP_TAG_ATTRIBUTE_SUBNET_MASK] != null ?
                    pList[TCCP_TAG_ATTRIBUTE_SUBNET_MASK].Value : "");

                m_tmsParams.CpuMacAddress = (pList[TCCP_TAG_ATTRIBUTE_MAC_ADDRESS] != null ?
                    pList[TCCP_TAG_ATTRIBUTE_MAC_ADDRESS].Value : "");

                m_tmsParams.CpuTcpPort = (pList[TCCP_TAG_ATTRIBUTE_TCP_PORT] != null ?
                pList[TCCP_TAG_ATTRIBUTE_TCP_PORT].Value : "");

                // notify settings to GUI
                NotifyDeviceInfo();
            }
        }

        private void GetSystemInfo()
        {
            TCCPParamList pList;
            string state;
            string stateInfo;

            if (m_tccp.SendGET(
                WAP_GET_SYSTEM_INFO,
                0,
                new TCCPParamList(),
                out pList,
                out state,
                out stateInfo) == true)
            {
                // all went well
                // store retrieved settings
                m_tmsParams.SysSerialNmbr = (pList[TCCP_TAG_ATTRIBUTE_SERIAL_NR] != null ?
                    pList[TCCP_TAG_ATTRIBUTE_SERIAL_NR].Value : "");

                m_tmsParams.SysModelName = (pList[TCCP_TAG_ATTRIBUTE_MODEL_NAME] != null ?
                    pList[TCCP_TAG_ATTRIBUTE_MODEL_NAME].Value : "");

                m_tmsParams.SysHardwareVersion = (pList[TCCP_TAG_ATTRIBUTE_HARDWARE_VERSION] != null ?
                    pList[TCCP_TAG_ATTRIBUTE_HARDWARE_VERSION].Value : "");

                m_tmsParams.SysBootVersion = (pList[TCCP_TAG_ATTRIBUTE_BOOT_VERSION] != null ?
                    pList[TCCP_TAG_ATTRIBUTE_BOOT_VERSION].Value : "");

                m_tmsParams.SysFirmwareVersion = (pList[TCCP_TAG_ATTRIBUTE_FIRMWARE_VERSION] != null ?
                    pList[TCCP_TAG_ATTRIBUTE_FIRMWARE_VERSION].Value : "");

                m_tmsParams.SysFpgaVersion = (pList[TCCP_TAG_ATTRIBUTE_FPGA_VERSION] != null ?
                    pList[TCCP_TAG_ATTRIBUTE_FPGA_VERSION].Value : "");

                m_tmsParams.SysRfSoft1Version = (pList[TCCP_TAG_ATTRIBUTE_RF_SOFTWARE1_VERSION] != null ?
                    pList[TCCP_TAG_ATTRIBUTE_RF_SOFTWARE1_VERSION].Value : "");

                m_tmsParams.SysRfSoft2Version = (pList[TCCP_TAG_ATTRIBUTE_RF_SOFTWARE2_VERSION] != null ?
                    pList[TCCP_TAG_ATTRIBUTE_RF_SOFTWARE2_VERSION].Value : "");

                m_tmsParams.SysRfHardware1Version = (pList[TCCP_TAG_ATTRIBUTE_RF_HARDWARE1_VERSION] != null ?
                    pList[TCCP_TAG_ATTRIBUTE_RF_HARDWARE1_VERSION].Value : "");

                m_tmsParams.SysRfHardware2Version = (pList[TCCP_TAG_ATTRIBUTE_RF_HARDWARE2_VERSION] != null ?
                    pList[TCCP_TAG_ATTRIBUTE_RF_HARDWARE2_VERSION].Value : "");

                // notify settings to GUI
                NotifySystemInfo();
            }
        }

        private void GetMicrophoneMode()
        {
            TCCPParamList pList;
            string state;
            string stateInfo;

            if (m_tccp.SendGET(
                WAP_GET_MICMODE,
                0,
                new TCCPParamList(),
                out pList,
                out state,
                out stateInfo) == true)
            {
                // all went well
                // store retrieved settings
                m_tmsParams.MicroMode = (TMSMICRO_MODE)(pList[TCCP_TAG_ATTRIBUTE_MIC_MODE] != null ?
                    int.Parse(pList[TCCP_TAG_ATTRIBUTE_MIC_MODE].Value) : (int)TMSMICRO_MODE.DECISION);

                // notify settings to GUI
                NotifyMicMode();
            }
        }

        private void GetVolumeFloor()
        {
            TCCPParamList pList;
            string state;
            string stateInfo;

            if (m_tccp.SendGET(
                WAP_GET_FLOOR_VOLUME,
                0,
                new TCCPParamList(),
                out pList,
                out state,
                out stateInfo) == true)
            {
                // all went well

                // store retrieved microphone settings
                m_tmsParams.VolumeFloor = (pList[TCCP_TAG_ATTRIBUTE_FLOOR_VOLUME] != null ?
                    int.Parse(pList[TCCP_TAG_ATTRIBUTE_FLOOR_VOLUME].Value) : 0);
            }
        }

        private void GetMaxMicUp()
        {
            TCCPParamList pList;
            string state;
            string stateInfo;

            if (m_tccp.SendGET(
                WAP_GET_MAXMIC,
                0,
                new TCCPParamList(),
                out pList,
                out state,
                out stateInfo) == true)
            {
                // all went well
                // store retrieved microphone settings
                m_tmsParams.MaxMicUp = (pList[TCCP_TAG_ATTRIBUTE_MAX_ACTIVE_MIC] != null ?
                    int.Parse(pList[TCCP_TAG_ATTRIBUTE_MAX_ACTIVE_MIC].Value) : 0);

                // notify Max Mics On settings to GUI
                NotifyMaxMicUp();
            }
        }

        private void GetLimiterGain()
        {
            TCCPParamList pList;
            string state;
            string stateInfo;

            if (m_tccp.SendGET(
                WAP_GET_LIMGAIN,
                0,
                new TCCPParamList(),
                out pList,
                out state,
                out stateInfo) == true)
            {
                // all went well
                // store retrieved settings
                m_tmsParams.LimiterGain = (pList[TCCP_TAG_ATTRIBUTE_GAIN] != null ?
                    int.Parse(pList[TCCP_TAG_ATTRIBUTE_GAIN].Value) : 0);

                // notify Limiter Gain settings to GUI
                NotifyLimiterGain();
            }
        }

        private void GetGainReduction()
        {
            TCCPParamList pList;
            string state;
            string stateInfo;

            if (m_tccp.SendGET(
                WAP_GET_GAIN_REDUCTION,
                0,
                new TCCPParamList(),
                out pList,
                out state,
                out stateInfo) == true)
            {
                // all went well
                // store retrieved settings
                m_tmsParams.GainReduction = (pList[TCCP_TAG_ATTRIBUTE_GAIN_REDUCTION] != null ?
                    int.Parse(pList[TCCP_TAG_ATTRIBUTE_GAIN_REDUCTION].Value) : 0);

                // notify gain reduction settings to GUI
                NotifyGainReduction();
            }
        }

        private void GetRfFreq()
        {
            TCCPParamList pList;
            string state;
            string stateInfo;

            if (m_tccp.SendGET(
                WAP_GET_RF_FREQ,
                0,
                new TCCPParamList(),
                out pList,
                out state,
                out stateInfo) == true)
            {
                // all went well
                // store retrieved settings
                m_tmsParams.RfFreq = (pList[TCCP_TAG_ATTRIBUTE_RF_FREQ] != null ?
                    int.Parse(pList[TCCP_TAG_ATTRIBUTE_RF_FREQ].Value) : 0);

                // notify RF frequency settings to GUI
                NotifyRfFreq();
            }
        }

        private void GetRfRoomSize()
        {
            TCCPParamList pList;
            string state;
            string stateInfo;

            if (m_tccp.SendGET(
                WAP_GET_RF_ROOMSIZE,
                0,
                new TCCPParamList(),
                out pList,
                out state,
                out stateInfo) == true)
            {
                // all went well
                // store retrieved settings
                m_tmsParams.RfRoomSize = (pList[TCCP_TAG_ATTRIBUTE_RF_ROOM_SIZE] != null ?
                    int.Parse(pList[TCCP_TAG_ATTRIBUTE_RF_ROOM_SIZE].Value) : 0);

                // notify RF room size settings to GUI
                NotifyRfRoomSize();
            }
        }

        /// <summary>
        /// The port must already be a valid AuxList index, since it is not checked against
        /// IsAuxIndex. int.Parse throws on any non-numeric field.
        /// </summary>
        private void GetAux(int port)
        {
            TCCPParamList pList;
            string state;
            string stateInfo;

            if (m_tccp.SendGET(
                WAP_GET_AUX,
                0,
                new TCCPParamList("id", port.ToString()),
                out pList,
                out state,
                out stateInfo) == true)
            {
                // all went well
                AuxList[port].Type = (pList[TCCP_TAG_ATTRIBUTE_AUX_TYPE] != null ?
                    int.Parse(pList[TCCP_TAG_ATTRIBUTE_AUX_TYPE].Value) : 0);

                AuxList[port].Port = (pList[TCCP_TAG_ATTRIBUTE_AUX_PORT] != null ?
                    int.Parse(pList[TCCP_TAG_ATTRIBUTE_AUX_PORT].Value) : 0);

                AuxList[port].Status = (pList[TCCP_TAG_ATTRIBUTE_AUX_STATUS] != null ?
                    int.Parse(pList[TCCP_TAG_ATTRIBUTE_AUX_STATUS].Value) : 0);

                AuxList[port].Volume = (pList[TCCP_TAG_ATTRIBUTE_AUX_VOLUME] != null ?
                    int.Parse(pList[TCCP_TAG_ATTRIBUTE_AUX_VOLUME].Value) : 0);

                AuxList[port].Chan = (pList[TCCP_TAG_ATTRIBUTE_AUX_CHAN] != null ?
                    int.Parse(pList[TCCP_TAG_ATTRIBUTE_AUX_CHAN].Value) : 0);

                NotifyAux(port);
            }
        }
        #endregion // Command Extensions
    }
}
