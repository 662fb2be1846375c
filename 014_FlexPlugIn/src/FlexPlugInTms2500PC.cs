/*
 * Talks to the server over TCP through a TcpOBDAVIO object that has this plugin as its callback
 * target. Start reads a host and port and starts that object. From then on, the object calls back
 * on connect, on disconnect, for each command received or sent, and on errors, and each callback
 * is passed to the host IFlexPlugIn as an event or an error. Received commands are trimmed and
 * parsed by ProcessCommand, which handles voting agenda items itself and leaves other codes to the
 * base class. Connected asks the TCP object directly, so no local flag has to be kept in step.
 */
using System;
using System.Windows.Forms;
using FlexInterop;
using ftp;


namespace FlexPlugIn
{
    /// <summary>
    /// TMS2500 plugin over TCP. Connection state and connect or disconnect events come from the
    /// TcpOBDAVIO callbacks rather than from a live-check.
    /// </summary>
    public class FlexPlugInTms2500PC : FlexPlugInTms, ITcpOBDAVIO
    {
        #region Member variables

        /// <summary>
        /// Created in the constructor; if that throws, it stays null and the error is reported
        /// rather than thrown.
        /// </summary>
        TcpOBDAVIO  m_tcpTMS;

        #endregion // Member variables
        #region Member functions

        /// <summary>
        /// FlexPlugInTms2500
        /// </summary>
        /// <param name="iFlexPlugIn"></param>
        /// <param name="parentControl"></param>
        public FlexPlugInTms2500PC(IFlexPlugIn iFlexPlugIn, System.Windows.Forms.Control parentControl)
            : base(iFlexPlugIn, parentControl)
        {
            try
            {
                m_tcpTMS = new TcpOBDAVIO(this);
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms2500PC.FlexPlugInTms2500PC", e.ToString());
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
        /// TMS_CMD_MIC_CHAIRMAN_ON
        /// </summary>
        public override string TMS_CMD_MIC_CHAIRMAN_ON { get { return "P"; } }

        /// <summary>
        /// TMS_CMD_MIC_CHAIRMAN_OFF
        /// </summary>
        public override string TMS_CMD_MIC_CHAIRMAN_OFF { get { return "p"; } }

        /// <summary>
        /// TMS_CMD_MIC_ON
        /// </summary>
        public override string TMS_CMD_MIC_ON   { get { return "M"; } }

        /// <summary>
        /// TMS_CMD_MIC_OFF
        /// </summary>
        public override string TMS_CMD_MIC_OFF  { get { return "m"; } }

        /// <summary>
        /// TMS_CMD_VOTING_AGENDA_OPEN
        /// </summary>
        public override string TMS_CMD_VOTING_AGENDA_OPEN { get { return "XO"; } }

        /// <summary>
        /// TMS_CMD_VOTING_AGENDA_CLOSE
        /// </summary>
        public override string TMS_CMD_VOTING_AGENDA_CLOSE { get { return "XC"; } }

        /// <summary>
        /// TMS_CMD_VOTING_AGENDA_ITEM
        /// </summary>
        public override string TMS_CMD_VOTING_AGENDA_ITEM { get { return "XI"; } }

        /// <summary>
        /// TMS_CMD_VOTING_UNANIMOUS
        /// </summary>
        public override string TMS_CMD_VOTING_UNANIMOUS { get { return "XE"; } }

        /// <summary>
        /// TMS_CMD_VOTING_START
        /// </summary>
        public override string TMS_CMD_VOTING_START { get { return "XV"; } }

        /// <summary>
        /// TMS_CMD_VOTING_STOP
        /// </summary>
        public override string TMS_CMD_VOTING_STOP { get { return "XS"; } }

        #endregion // TMS commands

        #region Interface IFlexPlugIn

        /// <summary>
        /// Dispose
        /// </summary>
        /// <returns></returns>
        public override bool Dispose()
        {
            try
            {
                // Stop runs before Dispose, so the connection is stopped before the TCP object is
                // released; any error is reported and true is still returned.
                Stop();

                if (null != m_tcpTMS)
                    m_tcpTMS.Dispose();
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms2500PC.Dispose", e.ToString());
            }
            return true;
        }

        /// <summary>
        /// Connected
        /// </summary>
        public override bool Connected    { get { return this.m_tcpTMS.IsConnected(); } }

        /// <summary>
        /// Start
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public override bool Start(string config)
        {
            // Defaults used when config is null; a config without a colon keeps the default port.
            string ipAddress = "127.0.0.1";
            int port = 5001;

            char[] separator = new char[1];
            separator[0] = ':';

            try
            {
                if (config != null)
                {
                    // The string is split at ':' and only the first two fields are read, so
                    // "server:6000" gives host server and port 6000; a port that does not parse
                    // leaves 0, since TryParse sets its output to 0 on failure.
                    string[] arg = config.Split(separator);
                    ipAddress = arg[0];
                    if (arg.Length > 1)
                    {
                        // Parse the decimal number
                        int.TryParse(arg[1], out port);
                    }
                }

                // Returns true once the TCP object has been started; whether a link exists shows
                // later through Connected and the connected event.
                m_tcpTMS.Start(ipAddress, port, CONNECTION_TYPE.TMS2500);

                return true;
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms2500.Open", e.ToString());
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
                // No disconnected event is raised here; that comes only through
                // TcpOBDAVIODisconnected.
                m_tcpTMS.Stop();
                return true;
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms2500PC.Stop", e.ToString());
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
                // The same SetLogging call with null turns logging off in DisableLogging.
                m_tcpTMS.SetLogging(loggingFile);
                return true;
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms2500PC.EnableLogging", e.ToString());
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
                m_tcpTMS.SetLogging(null);
                return true;
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms2500PC.DisableLogging", e.ToString());
            }
            return false;
        }

        #endregion // Interface IFlexPlugInTms

        #region ITcpOBDAVIO interface

        /// <summary>
        /// TcpOBDAVIOConnected
        /// </summary>
        /// <param name="tcpOBDAVIO"></param>
        /// <returns></returns>
        public bool  TcpOBDAVIOConnected(TcpOBDAVIO tcpOBDAVIO)
        {
            // Connection events carry no arguments; only the command events pass data to the host.
            m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_CONNECTED, null, "Connected to the server.");
            return true;
        }

        /// <summary>
        /// TcpOBDAVIODisconnected
        /// </summary>
        /// <param name="tcpOBDAVIO"></param>
        /// <returns></returns>
        public bool TcpOBDAVIODisconnected(TcpOBDAVIO tcpOBDAVIO)
        {
            m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_DISCONNECTED, null, "Disconnected from the server.");
            return true;
        }

        /// <summary>
        /// TcpOBDAVIOCommandIn
        /// </summary>
        /// <param name="tcpOBDAVIO"></param>
        /// <param name="command"></param>
        /// <returns></returns>
        public bool TcpOBDAVIOCommandIn(TcpOBDAVIO tcpOBDAVIO, string command)
        {
            FlexArgList args = new FlexArgList();
            args.Add("CommandIn", command);
            m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_COMMANDIN, args, "Received command from the server.");
            // The first character is dropped and the length passed leaves out the last four, so
            // for a 12-character line the text starts at its second character and commandLen is 7.
            // The CommandIn event above still carries the full line, and ProcessCommand's result
            // goes back to the TCP object.
            return ProcessCommand(command.Substring(1), command.Length - 1 - 4);
        }

        /// <summary>
        /// TcpOBDAVIOCommandOut
        /// </summary>
        /// <param name="tcpOBDAVIO"></param>
        /// <param name="command"></param>
        /// <returns></returns>
        public bool TcpOBDAVIOCommandOut(TcpOBDAVIO tcpOBDAVIO, string command)
        {
            FlexArgList args = new FlexArgList();
            args.Add("CommandOut", command);
            // Outgoing commands are only reported to the host as events; nothing here parses them.
            m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_COMMANDOUT, args, "Sent command to the server.");
            return true;
        }

        /// <summary>
        /// TcpOBDAVIOError
        /// </summary>
        /// <param name="tcpOBDAVIO"></param>
        /// <param name="error"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public bool TcpOBDAVIOError(TcpOBDAVIO tcpOBDAVIO, string error, string info)
        {
            // Only info is passed on, under a fixed title; the error string from the TCP object is
            // not forwarded.
            m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInTms2500PC error", info);
            return true;
        }

        /// <summary>
        /// ProcessCommand
        /// </summary>
        /// <param name="command"></param>
        /// <param name="commandLen"></param>
        /// <returns></returns>
        protected override bool ProcessCommand(string command, int commandLen)
        {
            string      cmd;
            int         len;
            FlexArgList tmsArgs = new FlexArgList();

            // Same handling as the serial plugin: cmd and len hold the leading code and its
            // length, and unrecognised input returns false.
            cmd = GetCommand(command, out len);
            if ((null == cmd) || (0 == len))
                return false;

            // Get the voting agenda item
            if (cmd == TMS_CMD_VOTING_AGENDA_ITEM)
            {
                // Check if we already received this item
                bool    sendEvent = true;
                // With no text after the code, the event is still sent, with empty arguments.
                if (commandLen > len)
                {
                    string  votingAgendaItem = command.Substring(len, commandLen - len);
                    // A repeat of the last item, kept in m_votingAgendaItem, is acknowledged with
                    // true but raises no event.
                    if (votingAgendaItem == m_votingAgendaItem)
                        sendEvent = false;
                    else
                    {
                        m_votingAgendaItem = votingAgendaItem;
                        tmsArgs.Add("Item", votingAgendaItem);
                        char[] separator = new char[1];
                        separator[0] = '#';

                        string[] items = votingAgendaItem.Split(separator);
                        // Exactly six '#'-separated fields fill number, amendment, name and three
                        // indexes; "4#0#Minutes#1#2#0" gives ItemNumber 4, ItemName Minutes and
                        // ItemIndex2 2. Any other count makes the whole text the name, with "0"
                        // everywhere else.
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

            // All other codes, including the chairman and voting codes overridden above, are
            // passed to the base class.
            return base.ProcessCommand(command, commandLen);
        }

        #endregion
        #endregion // Member functions
    }
}
