/*
 * Connects a Flex plugin to a TMS server over TCP and translates between the plugin host and the
 * server's text command protocol. The overridden properties supply the command codes that the base
 * class sends and matches. Start parses a "host:port" string and hands it to a TcpOBDAVIO
 * connection, which calls back into the ITcpOBDAVIO methods here. On connect a handshake is sent,
 * followed by a status request and a channel query. Each incoming frame is reported to the host,
 * trimmed, and routed through ProcessCommand, which handles voting agenda items itself and passes
 * everything else to the base class.
 */
using System;
using System.Text;
using System.Windows.Forms;
using FlexInterop;

namespace FlexPlugIn
{
    public class FlexPlugInTms5500 : FlexPlugInTms, ITcpOBDAVIO
    {
		/// <summary>
		/// The one connection object, created in the constructor with this instance as its callback
		/// target; connecting, sending, logging and status all go through it.
		/// </summary>
		private TcpOBDAVIO	m_tcpTMS;
		/// <summary>
		/// Several codes are shared: "1," serves set-channel, badge-not-required, channel-info and
		/// set-channel-done, and "1(" serves both agenda item and voting text. Any comparison
		/// against one of them also matches the others.
		/// </summary>
		public override string TMS_CMD_MIC_ON					{get {return("1L");}}
		public override string TMS_CMD_MIC_OFF					{get {return("1l");}}
		public override string TMS_CMD_MIC_REQUEST				{get {return("1D");}}
		public override string TMS_CMD_BADGE_IN					{get {return("1#");}}
		public override string TMS_CMD_BADGE_IN_ID				{get {return("1N");}}
		public override string TMS_CMD_BADGE_OUT				{get {return("1$");}} 
		public override string TMS_CMD_REQUEST_STATUS			{get {return("1V");}} 
		
		public override string TMS_CMD_VOLUME_FLOOR				{get {return("1X");}} 
		public override string TMS_CMD_VOLUME_SPEAKERS			{get {return("1Y");}} 

		public override string TMS_CMD_VOTING_AGENDA_OPEN		{get {return("1o");}}
		public override string TMS_CMD_VOTING_AGENDA_CLOSE		{get {return("1q");} }
		public override string TMS_CMD_VOTING_AGENDA_ITEM		{get {return("1("); }}

		public override string TMS_CMD_VOTING_SINGLE			{get {return("1F");}} 
		public override string TMS_CMD_VOTING_ALL				{get {return("1>");}}
		/// <summary>
		/// Each voting-mode code is "1" followed by the base class's mode constant.
		/// </summary>
		public override string TMS_CMD_VOTING_MODE_1OF2			{get {return("1" + VOTING_MODE_1OF2);}}
		public override string TMS_CMD_VOTING_MODE_1OF3			{get {return("1" + VOTING_MODE_1OF3);}}
		public override string TMS_CMD_VOTING_MODE_1OF4			{get {return("1" + VOTING_MODE_1OF4);}}
		public override string TMS_CMD_VOTING_MODE_1OF5			{get {return("1" + VOTING_MODE_1OF5);}}
		public override string TMS_CMD_VOTING_VOTING_TEXT		{get {return("1("); }}	
		public override string TMS_CMD_VOTING_INITIALIZE		{get {return("1o");}} 
		public override string TMS_CMD_VOTING_START				{get {return("1+");}} 
		public override string TMS_CMD_VOTING_STOP				{get {return("1=");}} 
		public override string TMS_CMD_VOTING_PANEL_KEYHIT		{get {return("1à");}} 
		public override string TMS_CMD_VOTING_PANEL_ENABLE		{get {return("1x1");}} 
		public override string TMS_CMD_VOTING_PANEL_DISABLE		{get {return("1x0");}} 
		public override string TMS_CMD_VOTING_PANEL_LED_MASK	{get {return("1µ");}}
		public override string TMS_CMD_VOTING_PANEL_KEY_MASK	{get {return("1ç");}} 

		public override string TMS_CMD_GET_MAX_CHANNELS			{get {return("1.");}} 
		public override string TMS_CMD_GET_CHANNEL_LABEL		{get {return("1_");}} 
		public override string TMS_CMD_SET_CHANNEL				{ get { return ("1,"); } }
		public override string TMS_CMD_SET_MAX_MIC_UP			{get {return("1xe");}}
		public override string TMS_CMD_SET_MAX_MIC_REQUEST		{get {return("1xU");}} 

		public override string TMS_CMD_MIC_OK					{get {return("1xl");}} 
		public override string TMS_CMD_MIC_NOK					{get {return("1xk");}} 
		public override string TMS_CMD_DCS_OK					{get {return("1xO");}} 
		public override string TMS_CMD_DCS_NOK					{get {return("1xN");}} 

		public override string TMS_CMD_PRESIDENT				{get {return("1xj");}} 

		public override string TMS_CMD_TOGGLE_REQUEST			{get {return("1D");}} 

		public override string TMS_CMD_BADGE_REQUIRED_YES		{get {return("1I");}}
		public override string TMS_CMD_BADGE_REQUIRED_NO		{get {return("1,");}}
		public override string TMS_CMD_SECRET_VOTING_YES		{get {return("1f");}}
		public override string TMS_CMD_SECRET_VOTING_NO			{get {return("1{");}}
		public override string TMS_CMD_REALTIME_VOTING			{get {return("1-");}}

		public override string TMS_CMD_TOGGLE_MICRO				{get {return("1T");}} 
		public override string TMS_CMD_SET_MICRO_STATUS			{get {return("1g");}} 
		public override string TMS_CMD_MICRO_MODE				{get {return("1U");}} 

		public override string TMS_CMD_DCS_MAXCHANNELS			{get {return("1.");}}
		public override string TMS_CMD_DCS_CHANNEL_LABEL		{get {return("1_");}}
		public override string TMS_CMD_CHANNEL_INFO				{get {return("1,");}}
		public override string TMS_CMD_SET_CHANNEL_DONE			{get {return("1,");}}

		public override string TMS_CMD_CLEAR_REQUEST			{get {return("1x<");}}

		public override string TMS_CMD_MICRO_BUTTON_EVENT	    {get {return("1G11");}}

		public FlexPlugInTms5500(IFlexPlugIn iFlexPlugIn, Control parentControl): base(iFlexPlugIn, parentControl)
		{
			try
			{
				// Passing this registers the ITcpOBDAVIO callbacks below, so connect, disconnect,
				// traffic and error notifications arrive on this object.
				m_tcpTMS = new TcpOBDAVIO(this);
				m_tcpTMS.Encoding = null;
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms5500.FlexPlugInTms5500", e.ToString());
			}
		}

		public override string Type()        {return("tms");}
		public override string Version()     {return("0.01 - 2005/11/23");}
		public override string Author()      {return("QRS");}
		public override string Description() {return("Flex plugin - TMS control");}

		/// <summary>
		/// Stops the connection before disposing it. Returns true even when an exception was
		/// reported.
		/// </summary>
		public override bool Dispose()
		{
			try
			{
				Stop();
				if(m_tcpTMS != null)
				{
					m_tcpTMS.Dispose();
				}
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms5500.Dispose", e.ToString());
			}
			return(true);

		}

		/// <summary>
		/// Returns the connection's send result unchanged. There is no try here, so exceptions
		/// reach the caller.
		/// </summary>
		public override bool Command2CE(string command)
		{
			return(m_tcpTMS.Command(command));
		}

		public override bool Connected
		{
			get{return(m_tcpTMS.IsConnected());}
		}

		/// <summary>
		/// With config "myhost:6000" the host is myhost and the port is 6000. "myhost:abc" keeps
		/// port 5011, and a null config keeps both defaults.
		/// </summary>
		public override bool Start(string config)
		{
			string strHost = "127.0.0.1";
			int    nPort   = 5011;
			char[] sep     = {':'};

			try
			{
				if(config != null)
				{
					// Only the first two parts after splitting on ':' are used. An empty config
					// yields an empty host.
					string[] args = config.Split(sep);
					strHost = args[0];
					if(args.Length > 1)
					{
						int port;
						if(int.TryParse(args[1], out port))
						{
							nPort = port;
						}
					}
				}
				m_tcpTMS.Start(strHost, nPort, CONNECTION_TYPE.TMS5500);
				return(true);
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms5500.Start", e.ToString());
			}
			return(false);
		}

		public override bool Stop()
		{
			try
			{
				m_tcpTMS.Stop();
				return(true);
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms5500.Stop", e.ToString());
			}
			return(false);
		}

		/// <summary>
		/// Both logging methods return false only after an exception has been reported to the host.
		/// </summary>
		public override bool EnableLogging(string loggingFile)
		{
			try
			{
				m_tcpTMS.SetLogging(loggingFile);
				return(true);
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms5500.EnableLogging", e.ToString());
			}
			return(false);
		}

		public override bool DisableLogging()
		{
			try
			{
				m_tcpTMS.SetLogging(null);
				return(true);
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms5500.DisableLogging", e.ToString());
			}
			return(false);
		}

        /// <summary>
        /// Called by the connection once the socket is up; returning false means the session was
        /// rejected.
        /// </summary>
        public bool TcpOBDAVIOConnected(TcpOBDAVIO tcpOBDAVIO)
        {
			// If the handshake cannot be sent, the socket is closed and no connected event is
			// raised.
			if(!Command2CE("10I9999".ToString()))
			{
				m_tcpTMS.Close();
				return(false);
			}
			m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_CONNECTED, null, "Connected to the server.");
			// The status request and the channel query run only after the handshake has succeeded
			// and the host has been told about the connection.
			Command2CE(TMS_CMD_REQUEST_STATUS);
			GetMaxChannels();
			return(true);
        }

        /// <summary>
        /// Only notifies the host; no state is reset here.
        /// </summary>
        public bool TcpOBDAVIODisconnected(TcpOBDAVIO tcpOBDAVIO)
        {
			m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_DISCONNECTED, null, "Disconnected from the server.");
			return(true);
        }

		protected override bool ProcessCommand(string command, int commandLen)
		{
			string cmd;
			int nArgIndex;
			FlexArgList arg = new FlexArgList();

			cmd = GetCommand(command, out nArgIndex);
			// A missing command code, or an argument index of zero from GetCommand, rejects the
			// frame before any matching.
			if (cmd == null || nArgIndex == 0)
			{
				return (false);
			}

			// Agenda items are handled here and never reach the base class.
			if (cmd == TMS_CMD_VOTING_AGENDA_ITEM)
			{
				bool bSendEvent = true;
				if (commandLen > nArgIndex)
				{
					string item = command.Substring(nArgIndex, commandLen - nArgIndex);
					// Identical consecutive item text is suppressed but still counts as handled.
					// With no argument text at all, an event with an empty argument list is sent.
					if (item == m_votingAgendaItem)
					{
						bSendEvent = false;		//In case of repeated command 1( .. .. .. .. .. .. .. from CDMs in sequential online-orders -> only forward first one...
					}
					else
					{
						m_votingAgendaItem = item;
						arg.Add("Item", item);
						// Fixed-width layout: 4 characters of number at offset 0, 3 of amendment
						// at 4, 250 of name at 7, then three 3-character indexes at 257, 260 and
						// 263, and the debate number at 266. The item therefore needs at least 269
						// characters, or Substring throws.
						arg.Add("ItemNumber", item.Substring(0, 4));
						arg.Add("ItemAmendement", item.Substring(4, 3));
						// An empty char array makes TrimEnd strip trailing white-space padding
						// from the name.
						arg.Add("ItemName", item.Substring(7, 250).TrimEnd(new char[] { }));  // 250bytes text of motion
						arg.Add("ItemIndex1", item.Substring(257, 3));   // 3bytes index1
						arg.Add("ItemIndex2", item.Substring(260, 3));   // 3bytes index2
						arg.Add("ItemIndex3", item.Substring(263, 3));   // 3bytes index3
						arg.Add("ItemDebat", item.Substring(266, 3));   // 3bytes debat-number
					}
				}
				if (bSendEvent)
				{
					m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_VOTINGAGENDAITEM, arg, "Voting item.");
				}
				return (true);
			}
			return (base.ProcessCommand(command, commandLen));
		}

        public bool TcpOBDAVIOCommandIn(TcpOBDAVIO tcpOBDAVIO, string command)
        {
			FlexArgList arg = new FlexArgList();
			arg.Add("CommandIn", command);
			m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_COMMANDIN, arg, "Received command from the server.");
			// Drops the frame's first character and excludes its last four from the length. A
			// 20-character frame becomes a 19-character string with commandLen 15.
			return(ProcessCommand(command.Substring(1), command.Length - 1 - 4));
		}

        public bool TcpOBDAVIOCommandOut(TcpOBDAVIO tcpOBDAVIO, string command)
        {
			FlexArgList arg = new FlexArgList();
			arg.Add("CommandOut", command);
			m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_COMMANDOUT, arg, "Sent command to the server.");
			return(true);
        }

        /// <summary>
        /// Only the info text is forwarded to the host's error channel.
        /// </summary>
        public bool TcpOBDAVIOError(TcpOBDAVIO tcpOBDAVIO, string error, string info)
        {
			m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInTms5500 error", info);
			return(true);
        }
    }
}
