/*
 * Talks to the server over a serial line. Start reads a colon-separated settings string and starts
 * the serial transport, which was created with this object as its callback, so received data comes
 * back through FlexPlugInEvent. Each received line is forwarded to the host, resets the live-check
 * counter, marks the link connected if it was not, and is then parsed by ProcessCommand; voting
 * agenda items are handled here and other commands go to the base class. Connection state comes
 * from traffic alone: a LiveCheck thread declares the link lost after several silent checks, and
 * Stop also clears it. Command2CE sends text out over the same transport.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using FlexInterop;
using ftp;


namespace FlexPlugIn
{
    public class FlexPlugInTms2500CPU : FlexPlugInTms, IFlexPlugIn
    {
        #region Member variables

        /// <summary>
        /// Created in the constructor with this object as its IFlexPlugIn, so its events and errors
        /// arrive in FlexPlugInEvent and FlexPlugInError below.
        /// </summary>
        FlexPlugInRS232 m_rs232;

        /// <summary>
        /// Set only when a line is received while the flag is false, and cleared by Stop or by a
        /// LiveCheck timeout; opening the port does not set it.
        /// </summary>
        bool            m_connected;
        /// <summary>
        /// The thread currently allowed to run LiveCheck; assigning a new one makes any older
        /// LiveCheck loop exit after its sleep.
        /// </summary>
        Thread          m_threadConnect;
        /// <summary>
        /// Number of live checks since the last received line; FlexPlugInEvent sets it to 0 and
        /// LiveCheck increments it.
        /// </summary>
        int             m_liveChecks;

        #endregion // Member variables
        #region Member functions

        /// <summary>
        /// FlexPlugInTms2500CPU
        /// </summary>
        /// <param name="iFlexPlugIn"></param>
        /// <param name="parentControl"></param>
        public FlexPlugInTms2500CPU(IFlexPlugIn iFlexPlugIn, System.Windows.Forms.Control parentControl)
            : base(iFlexPlugIn, parentControl)
        {
            try
            {
                m_connected = false;
                // If this throws, m_rs232 stays null and the error is reported instead of thrown,
                // so construction still completes.
                m_rs232 = new FlexPlugInRS232(this, parentControl);
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms2500CPU.FlexPlugInTms2500CPU", e.ToString());
            }
        }

        /// <summary>
        /// Type
        /// </summary>
        /// <returns></returns>
        public override string Type()
        {
            return "tms2500";
        }

        /// <summary>
        /// Version
        /// </summary>
        /// <returns></returns>
        public override string Version()
        {
            return "0.01 - 2007/06/12";
        }

        /// <summary>
        /// Author
        /// </summary>
        /// <returns></returns>
        public override string Author()
        {
            return "JD";
        }

        /// <summary>
        /// Description
        /// </summary>
        /// <returns></returns>
        public override string Description()
        {
            return "Flex plugin - TMS2500 control";
        }

        #region TMS commands

        /// <summary>
        /// TMS_CMD_MIC_ON
        /// </summary>
        public override string TMS_CMD_MIC_ON   { get { return "1L"; } }

        /// <summary>
        /// TMS_CMD_MIC_OFF
        /// </summary>
        public override string TMS_CMD_MIC_OFF  { get { return "1l"; } }

        /// <summary>
        /// TMS_CMD_MIC_REQUEST
        /// </summary>
        public override string TMS_CMD_MIC_REQUEST  { get { return "1D"; } }

        /// <summary>
        /// TMS_CMD_VOTING_AGENDA_ITEM, as the 5500's; the item is handled by ProcessCommand below.
        /// </summary>
        public override string TMS_CMD_VOTING_AGENDA_ITEM  { get { return "1("; } }

        /// <summary>
        /// TMS_CMD_EXECUTE_ACTION
        /// </summary>
        public override string TMS_CMD_EXECUTE_ACTION  { get { return "1[F"; } }

        /// <summary>
        /// TMS_CMD_VOLUME_FLOOR
        /// </summary>
        public override string TMS_CMD_VOLUME_FLOOR  { get { return "1X"; } }

        /// <summary>
        /// TMS_CMD_VOLUME_SPEAKERS
        /// </summary>
        public override string TMS_CMD_VOLUME_SPEAKERS  { get { return "1Y"; } }

        /// <summary>
        /// TMS_CMD_TOGGLE_MICRO
        /// </summary>
        public override string TMS_CMD_TOGGLE_MICRO  { get { return "1T"; } }

        /// <summary>
        /// TMS_CMD_MICRO_MODE
        /// </summary>
        public override string TMS_CMD_MICRO_MODE  { get { return "1U"; } }

        /// <summary>
        /// TMS_CMD_STRING_UPLOAD
        /// </summary>
        /// <returns></returns>
        public override string TMS_CMD_STRING_UPLOAD    { get { return "1xr"; } }

        /// <summary>
        /// TMS_CMD_ACTION_UPLOAD
        /// </summary>
        /// <returns></returns>
        public override string TMS_CMD_ACTION_UPLOAD    { get { return "1xq"; } }

        /// <summary>
        /// TMS_CMD_ENABLE_MENU
        /// </summary>
        /// <returns></returns>
        public override string TMS_CMD_ENABLE_MENU      { get { return "1xs"; } }

        #endregion // TMS commands

        #region Interface IFlexPlugInTms

        /// <summary>
        /// Connected
        /// </summary>
        public override bool     Connected { get { return this.m_connected; } }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <returns></returns>
        public override bool Dispose()
        {
            try
            {
                // Stop closes the serial link, raises the disconnected event and clears
                // m_connected, which ends LiveCheck.
                Stop();

                // Covers a failed constructor; whatever goes wrong is reported, and Dispose still
                // returns true.
                if (null != m_rs232)
                    m_rs232.Stop();
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms2500CPU.Dispose", e.ToString());
            }
            return true;
        }

        /// <summary>
        /// Command2CE
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public override bool Command2CE(string command)
        {
            try
            {
                // Returns true once the transport accepts the text; a thrown error is reported and
                // yields false, so true does not confirm any reply.
                m_rs232.Send(command, false);
                return true;
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms2500CPU.Open", e.ToString());
            }
            return false;
        }

        /// <summary>
        /// LiveCheck
        /// </summary>
        void LiveCheck()
        {
            // Runs on its own thread until m_connected goes false or a newer LiveCheck thread
            // replaces it. Stop and this loop's own timeout both clear the flag, which ends the
            // thread within one sleep.
            while (m_connected && Thread.CurrentThread == m_threadConnect)
            {
                // Because of the post-increment the test sees 0, 1, 2, 3 on successive passes;
                // with a 3000 ms sleep after each, the fourth pass without a received line, at
                // least 9 seconds after the last one, raises the disconnected event.
                if (m_liveChecks++ > 2)
                {
                    // Clearing the flag ends this loop after the sleep and lets the next received
                    // line start a fresh thread.
                    m_connected = false;
                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_DISCONNECTED, null, "Disconnected from the server.");
                }

                Thread.Sleep(3000);
            }
        }

        /// <summary>
        /// Start
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public override bool Start(string config)
        {
            // Each default applies to any field the settings string leaves out.
            string comPort = "COM1";
            int baudRate = 19200;
            string parity = "none";
            int dataBits = 8;
            string stopBits = "1";
            string flowControl = "none";
            int connectTimeout = 1000;
            int pollingDelay = 2000;
            uint firstByteDelay = 10;
            uint receiveTimeout = 1000;

            char[] separator = new char[1];
            separator[0] = ':';

            try
            {
                if (config != null)
                {
                    // Fields are read by position: port, baud rate, parity, data bits, stop bits,
                    // flow control, connect timeout, polling delay, first-byte delay and receive
                    // timeout. For example, "COM3:9600:even" gives port COM3, 9600 baud, even
                    // parity and defaults for the rest.
                    string[] arg = config.Split(separator);
                    comPort = arg[0];
                    // A numeric field that does not parse leaves 0, not the default, because
                    // TryParse sets its output to 0 on failure; "COM3:fast" gives baud rate 0.
                    if (arg.Length > 1)
                    {
                        // Parse the decimal number
                        int.TryParse(arg[1], out baudRate);
                        if (arg.Length > 2)
                        {
                            parity = arg[2];
                            if (arg.Length > 3)
                            {
                                // Parse the decimal number
                                int.TryParse(arg[3], out dataBits);
                                if (arg.Length > 4)
                                {
                                    stopBits = arg[4];
                                    if (arg.Length > 5)
                                    {
                                        flowControl = arg[5];
                                        if (arg.Length > 6)
                                        {
                                            // Parse the decimal number
                                            int.TryParse(arg[6], out connectTimeout);
                                            if (arg.Length > 7)
                                            {
                                                // Parse the decimal number
                                                int.TryParse(arg[7], out pollingDelay);
                                                if (arg.Length > 8)
                                                {
                                                    // Parse the decimal number
                                                    uint.TryParse(arg[8], out firstByteDelay);
                                                    if (arg.Length > 9)
                                                    {
                                                        // Parse the decimal number
                                                        uint.TryParse(arg[9], out receiveTimeout);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Receive and send protocols are set before Start opens the port, so they are in
                // place for the first exchange.
                m_rs232.SetReceiveProtocol("televic", "37,13");
                m_rs232.SetSendProtocol("televic", "37,13");
                // A failure here is reported and makes Start return false. True means the
                // transport was started, not that data has arrived, and only arriving data sets
                // Connected.
                m_rs232.Start(comPort, baudRate, parity, dataBits, stopBits, flowControl, connectTimeout, pollingDelay, firstByteDelay, receiveTimeout);
                return true;
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms2500CPU.Start", e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Stop
        /// </summary>
        /// <returns></returns>
        public override bool Stop()
        {
            try
            {
                // The disconnected event is raised even if no line was ever received; clearing
                // m_connected afterwards ends LiveCheck within one sleep.
                m_rs232.Stop();
                m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_DISCONNECTED, null, "Disconnected from the server.");
                m_connected = false;
                return true;
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms2500CPU.Close", e.ToString());
            }
            return false;
        }

        /// <summary>
        /// EnableLogging
        /// </summary>
        /// <param name="loggingFile"></param>
        /// <returns></returns>
        public override bool EnableLogging(string loggingFile)
        {
            try
            {
                // Logging is handed entirely to the serial transport; an error it throws is
                // reported and gives false.
                m_rs232.EnableLogging(loggingFile, false, true);
                return true;
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms2500CPU.EnableLogging", e.ToString());
            }
            return false;
        }

        /// <summary>
        /// DisableLogging
        /// </summary>
        /// <returns></returns>
        public override bool DisableLogging()
        {
            try
            {
                // Mirrors EnableLogging: a transport error is reported and yields false.
                m_rs232.DisableLogging();
                return true;
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms2500CPU.DisableLogging", e.ToString());
            }
            return false;
        }
        #endregion // Interface IFlexPlugIn

        #region IFlexPlugIn interface

        /// <summary>
        /// FlexPlugInError
        /// </summary>
        /// <param name="flexPlugIn"></param>
        /// <param name="pluginError"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public bool FlexPlugInError(FlexPlugInBase flexPlugIn, string pluginError, string info)
        {
            // Errors from the serial transport reach the host with this plugin as their source,
            // whichever plugin the transport named.
            return m_iFlexPlugIn.FlexPlugInError(this, pluginError, info);
        }

        /// <summary>
        /// ProcessCommand
        /// </summary>
        /// <param name="command"></param>
        /// <param name="commandLen"></param>
        /// <returns></returns>
        protected override bool ProcessCommand(string command, int commandLen)
        {
            string cmd;
            int len;
            FlexArgList tmsArgs = new FlexArgList();

            // The code is returned in cmd with its length in len; the text after it, up to
            // commandLen, is read as the command's argument.
            cmd = GetCommand(command, out len);
            // Input with no recognisable code returns false without raising any event.
            if ((null == cmd) || (0 == len))
                return false;

            // Get the voting agenda item
            if (cmd == TMS_CMD_VOTING_AGENDA_ITEM)
            {
                // Check if we already received this item
                bool sendEvent = true;
                // If no text follows the code, the event is still sent, with an empty argument
                // list.
                if (commandLen > len)
                {
                    string votingAgendaItem = command.Substring(len, commandLen - len);
                    // m_votingAgendaItem keeps the last item sent, so an identical repeat is
                    // acknowledged with true but raises no event.
                    if (votingAgendaItem == m_votingAgendaItem)
                        sendEvent = false;
                    else
                    {
                        m_votingAgendaItem = votingAgendaItem;
                        tmsArgs.Add("Item", votingAgendaItem);
                        char[] separator = new char[1];
                        separator[0] = '#';

                        string[] items = votingAgendaItem.Split(separator);
                        // Six '#'-separated fields map in order to number, amendment, name and
                        // three indexes; "12#1#Budget#3#0#0" gives ItemNumber 12, ItemName Budget
                        // and ItemIndex1 3. Any other count sends the whole text as ItemName, with
                        // "0" in every other field.
                        if ((null != items) && (6 == items.Length))
                        {
                            tmsArgs.Add("ItemNumber", items[0]);
                            tmsArgs.Add("ItemAmendement", items[1]);
                            tmsArgs.Add("ItemName", items[2]);
                            tmsArgs.Add("ItemIndex1", items[3]);
                            tmsArgs.Add("ItemIndex2", items[4]);
                            tmsArgs.Add("ItemIndex3", items[5]);
                        }
                        else
                        {
                            tmsArgs.Add("ItemNumber", "0");
                            tmsArgs.Add("ItemAmendement", "0");
                            tmsArgs.Add("ItemName", votingAgendaItem);
                            tmsArgs.Add("ItemIndex1", "0");
                            tmsArgs.Add("ItemIndex2", "0");
                            tmsArgs.Add("ItemIndex3", "0");
                        }
                    }
                }
                if (sendEvent)
                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_VOTINGAGENDAITEM, tmsArgs, "Voting item.");
                return true;
            }

            // Every other command code is left to the base class.
            return base.ProcessCommand(command, commandLen);
        }

        //--------------------------------
        // IFlexPlugIn interface
        //--------------------------------
        
        /// <summary>
        /// FlexPlugInEvent
        /// </summary>
        /// <param name="flexPlugIn"></param>
        /// <param name="pluginEvent"></param>
        /// <param name="eventArgs"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public bool  FlexPlugInEvent(FlexPlugInBase flexPlugIn, string pluginEvent, FlexArgList eventArgs, string info)
        {
            // Forward the event
            m_iFlexPlugIn.FlexPlugInEvent(this, pluginEvent, eventArgs, info);

            // Only the "datain" event is turned into a command; every event, this one included,
            // has already been forwarded to the host unchanged above.
            if ("datain" == pluginEvent)
            {
                // Get the argument
                string dataIn = eventArgs.GetArgValue("DataIn");

                FlexArgList args = new FlexArgList();
                args.Add("CommandIn", dataIn);
                m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_COMMANDIN, args, "Received command from the server.");
                // Any received line shows the link is alive, so the LiveCheck count restarts
                // before the connection test below.
                m_liveChecks = 0;
                // The first line received after a disconnect raises the connected event and starts
                // exactly one LiveCheck thread. An older LiveCheck thread that is still sleeping
                // exits once it is no longer m_threadConnect.
                if (false == m_connected)
                {
                    m_connected = true;
                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_CONNECTED, null, "Connected to the server.");
                    m_threadConnect = new Thread(new ThreadStart(this.LiveCheck));
                    m_threadConnect.Start();
                }

                // The whole received line is parsed, with its full length taken as the command
                // length.
                ProcessCommand(dataIn, dataIn.Length);
            }
            // Returns true whether or not the event was a command or the command was recognised.
            return true;
        }

        #endregion
        #endregion // Member functions
    }
}
