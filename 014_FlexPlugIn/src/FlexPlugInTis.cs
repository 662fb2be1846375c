using System;
using System.Windows.Forms;
using ftp;
using tccp;
using System.Collections;
using FlexInterop;

namespace FlexPlugIn
{
	/// <summary>
	/// FlexPlugIn.
	/// Connects to TIS server and processes the data to get 
	/// current TIS configuration.
	/// </summary>
	public class FlexPlugInTis : 
		FlexPlugInBase,
		ITcpOBDAVIO
	{
		
		// Commands
		//
		// Dates: 2006-07-11
		//
		// 2Z9999999999		- Configuration
		// 2A			- Number of booths and desks
		// 2P99			- Check status of all desks
		// 2C99			- Check channel configuration
		// 2W9999999		- Show selected channel for all desks
		//
		// The command codes (2, A, P...) 
		// are defined within the TIS project and never change.
		//
		private const int MAX_BOOTHS = 128;
		private const string TIS_CMD_CONFIGURATION = "2Z";
		private const string TIS_CMD_NR_OF_BOOTHS_DESKS = "2A";
		private const string TIS_CMD_ALLDESKS = "2P";
		private const string TIS_CMD_ALLCHANNELS = "2C";
		private const string TIS_CMD_TIS_DATA = "2W";

		// Event
		private const string EVENT_CONNECTED = "connected";
		private const string EVENT_DISCONNECTED = "disconnected";
		public const string EVENT_COMMANDIN = "commandin";
		public const string EVENT_COMMANDOUT = "commandout";
		private const string EVENT_BOOTHCOUNT = "boothcount";
		private const string EVENT_CHANNELA = "channela";
		private const string EVENT_CHANNELB = "channelb";
		private const string EVENT_CHANNELLANGUAGE = "channellanguage";
		private const string EVENT_MICON = "micon";
		private const string EVENT_MICOFF = "micoff";
		private const string EVENT_RELAY = "relay";

		// Event arguments
		private const string ARG_BOOTHCOUNT = "BoothCount";
		private const string ARG_BOOTHNUMBER = "BoothNumber";
		private const string ARG_DESKNUMBER = "DeskNumber";
		private const string ARG_RELAY = "Relay";
		private const string ARG_CHANNELTYPE = "ChannelType";
		private const string ARG_CHANNELNUMBER = "ChannelNumber";
		private const string ARG_CHANNELLANGUAGE = "ChannelLanguage";

		private string m_boothCount;
		private string m_boothNumber;
		private string m_deskNumber;
		private string m_relay;
		private string m_channelType;
		private string m_channelNumber;
		private string m_channelLanguage;

		private ArrayList m_channelList;
		private ArrayList m_boothList;

		// TIS server connection handler
		private TcpOBDAVIO m_tcpTIS;
		/// <summary>
		/// FlexPlugInTis.
		/// </summary>
		/// <param name="iFlexPlugIn"></param>
		/// <param name="parentControl"></param>
		public FlexPlugInTis(IFlexPlugIn iFlexPlugIn, Control parentControl) : 
			base (iFlexPlugIn, parentControl)
		{
			// Any failure here is reported to the host rather than thrown, so the plug-in object
			// still exists but its lists or connection may be null.
			try
			{
				m_tcpTIS = new TcpOBDAVIO(this);
				m_channelList = new ArrayList();
				m_boothList = new ArrayList();
				
				// initialize, invalid values
				m_boothCount = "0";
				m_boothNumber = "0";
				m_deskNumber = "0";
				m_channelType = "0";
				m_channelNumber = "0";
				m_channelLanguage = "";
				m_relay = "-1";
			}
			catch(Exception ex)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInTis exception error", ex.ToString());
			}
		}
		/// <summary>
		/// Type. Predefined property for the control.
		/// </summary>
		public override string Type() 
		{
			return "tis";
		}
		/// <summary>
		/// Version.
		/// </summary>
		public override string Version() 
		{
			return("0.01 - 2005/11/29");
		}
		/// <summary>
		/// Author.
		/// </summary>
		public override string Author() 
		{
			return "TALRIVIA";
		}
		/// <summary>
		/// Description.
		/// </summary>
		public override string Description() 
		{
			
			return("Flex plugin - TIS control");
		}
		/// <summary>
		/// Dispose. Called when the plugin is released.
		/// </summary>
		public override bool Dispose() 
		{
			try
			{
				// The connection is stopped before it is disposed, so no further callbacks reach
				// this object while it is being released.
				Stop();
				if (m_tcpTIS != null)
				{
					m_tcpTIS.Dispose();
					m_tcpTIS = null;
				}
				return true;
			}
			catch(Exception ex)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInTis exception error", ex.ToString());
			}
			return false;
		}
		/// <summary>
		/// BoothCount.
		/// </summary>
		public string BoothCount
		{
			get {return m_boothCount;}
		}
		/// <summary>
		/// BoothNumber.
		/// </summary>
		public string BoothNumber
		{
			get {return m_boothNumber;}
		}
		/// <summary>
		/// DeskNumber.
		/// </summary>
		public string DeskNumber
		{
			get {return m_deskNumber;}
		}

		public string Relay
		{
			get {return m_relay;}
		}
		/// <summary>
		/// ChannelType.
		/// </summary>
		public string ChannelType
		{
			get {return m_channelType;}
		}
		/// <summary>
		/// ChannelNumber.
		/// </summary>
		public string ChannelNumber
		{
			get {return m_channelNumber;}
		}
		/// <summary>
		/// ChannelLanguage.
		/// </summary>
		public string ChannelLanguage
		{
			get {return m_channelLanguage;}
		}
		/// <summary>
		/// Start.
		/// </summary>
		public void Start(string ip, int portRemote)
		{
			try
			{
				m_tcpTIS.Start(ip, portRemote, CONNECTION_TYPE.TIS5500);
				
			}
			catch(Exception ex)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInTis exception error", ex.ToString());
			}
		}
		/// <summary>
		/// Stop.
		/// </summary>
		public void Stop()
		{
			try
			{
				if (m_tcpTIS != null)
				{
					m_tcpTIS.Stop();
				}
			}
			catch(Exception ex)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInTis exception error", ex.ToString());
			}
		}
		/// <summary>
		/// GetNumber. Gets numeric number from fixed length of command buffer.
		/// Trims all '0' prefixed.
		/// </summary>
		private int GetNumber(string number, int start, int length)
		{
			char[] c = {'0'};
			try
			{
				// A field that runs past the end of the command counts as 0, so short packets
				// yield zeros instead of an exception.
				if (start + length > number.Length)
					return 0;
				// Leading zeros are stripped before parsing, e.g. "0012" gives 12 and "00" gives
				// "", which returns 0. Text that is not a number is reported as an error and also
				// returns 0.
				number = number.Substring(start, length).Trim();
				number = number.TrimStart(c);
				if (number == "")
					return 0;
				return int.Parse(number);
			}
			catch(Exception ex)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInTis exception error", ex.ToString());
			}
			return 0;
		}
		/// <summary>
		/// GetChannel. Return channel data.
		/// </summary>
		private Channel GetChannel(int channelNumber)
		{
			try
			{
				// Channels are found by list position, so channel N is only correct when channels
				// were added in order 1, 2, 3 and so on. Zero or a number past the list returns
				// null without reporting an error.
				if (channelNumber == 0 || channelNumber > m_channelList.Count)
					return null;
				return (Channel)m_channelList[(int)(channelNumber - 1)];
			}
			catch(Exception ex)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInTis exception error", ex.ToString());
			}
			return null;
		}
		/// <summary>
		/// GetBooth. Return booth data.
		/// </summary>
		private Booth GetBooth(int boothNumber)
		{
			try
			{
				// Booth numbers are 1-based; an out-of-range number is reported to the host and
				// returns null.
				if (boothNumber <= 0 || boothNumber > m_boothList.Count)
				{
					m_iFlexPlugIn.FlexPlugInError(this, "Application error", "Wrong booth number '" + boothNumber + "'.");
					return null;
				}
				return (Booth)m_boothList[(int)(boothNumber - 1)];
			}
			catch(Exception ex)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInTis exception error", ex.ToString());
			}
			return null;
		}
		/// <summary>
		/// GetDesk. Return desk data.
		/// </summary>
		private Desk GetDesk(int boothNumber, int deskNumber)
		{
			Booth booth;
			try
			{
				booth = GetBooth(boothNumber);
				if (booth != null)
				{
					// This range check lets desk 0 through, whereas RefreshDesk requires at least
					// 1.
					if (deskNumber < 0 || deskNumber > booth.DeskCount)
					{
						m_iFlexPlugIn.FlexPlugInError(this, "Application error", "Wrong desk number '" + deskNumber + "' for booth '" + boothNumber + "'.");
						return null;
					}
					return booth.GetDesk(deskNumber);
				}
			}
			catch(Exception ex)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInTis exception error", ex.ToString());
			}
			return null;
		}
		/// <summary>
		/// CreateSynchronizeList.
		/// Creates the list of events to synchronize for a new connection.
		/// </summary>
		public EventSyncList CreateSynchronizeList()
		{
			try
			{
				EventSyncList syncList = new EventSyncList();
				// Only the booth count is replayed to a new connection; desk and channel states
				// are not.
				syncList.Add(EVENT_BOOTHCOUNT, ARG_BOOTHCOUNT, m_boothCount.ToString());
				return syncList;
			}
			catch(Exception ex)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.Synchronize", ex.ToString());
			}
			return null;
		}

		/// <summary>
		/// ProcessCommand.
		/// </summary>
		public bool ProcessCommand(string command)
		{
			try
			{
				// The first character of every incoming command is skipped, so the command code
				// starts at index 1. Codes 2Z and 2P are recognised and accepted but produce no
				// event.
				if (command.Substring(1).StartsWith(TIS_CMD_CONFIGURATION))
				{
				}
				else if (command.Substring(1).StartsWith(TIS_CMD_NR_OF_BOOTHS_DESKS))
				{
					lock(m_boothList)
					{
						// The booth list is rebuilt from scratch on every 2A reply, which drops
						// any desk state collected earlier.
						m_boothList.Clear();
						// The booth count is at offset 4 (2 digits), followed by a 2-digit desk
						// count per booth starting at offset 6. For example, booth 3's desk count
						// is at 6 + 2*2 = 10.
						int boothCount = GetNumber(command, 4, 2);
						for(int booth = 0; booth < boothCount; booth++)
						{
							Booth b = new Booth(this, m_iFlexPlugIn, booth + 1);
							int deskCount = GetNumber(command, 6 + (booth * 2), 2);
							for(int desk = 0; desk < deskCount; desk++)
							{
								b.AddDesk(desk + 1);
							}
							m_boothList.Add(b);
						}
						lock(m_boothCount)
						{
							m_boothCount = boothCount.ToString();

							FlexArgList args = new FlexArgList();
							args.Add(ARG_BOOTHCOUNT, m_boothCount);

							// signal pulse out
							m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_BOOTHCOUNT, args, "Number of booths = '" + m_boothCount + "'.");
						}
					}
				}
				else if (command.Substring(1).StartsWith(TIS_CMD_ALLDESKS))
				{
				}
				else if (command.Substring(1).StartsWith(TIS_CMD_ALLCHANNELS))
				{
					lock(m_channelLanguage)
					{
						lock(m_channelNumber)
						{
							// The channel number is at offset 3 (2 digits). The language text
							// starts at offset 5 and runs up to the last 4 characters.
							int channelNumber = GetNumber(command, 3, 2);
							m_channelNumber = channelNumber.ToString();
							FlexArgList args;

							// More than 9 characters are needed to leave any language text. For
							// example, a 12-character command gives Substring(5) of 7 characters,
							// and after dropping the last 4, characters 5 to 7 remain.
							if (command.Length > 9)
							{
								m_channelLanguage = command.Substring(5); // remove command chars
								m_channelLanguage = m_channelLanguage.Substring(0, m_channelLanguage.Length - 4).Trim();
							}
							else
							{
								m_channelLanguage = "Wrong lng format";
							}
							Channel ch;
							// A number not yet in the list is appended at the end, which only
							// lines up with GetChannel when channel numbers arrive in ascending
							// order without gaps.
							if ((ch = GetChannel(channelNumber)) == null)
							{
								ch = new Channel(channelNumber, m_channelLanguage);
								m_channelList.Add(ch);
							}
							else
							{
								ch.Language = m_channelLanguage;
							}

							args = new FlexArgList();
							args.Add(ARG_CHANNELLANGUAGE, m_channelLanguage);

							// signal pulse out
							m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_CHANNELLANGUAGE, args, "Channel '" + m_channelNumber + "' has language '" + m_channelLanguage +"'.");
						}
					}
				}
				else if (command.Substring(1).StartsWith(TIS_CMD_TIS_DATA))
				{
					int boothNumber, deskNumber, channelType, channelToChannel;
					int channelNumber;
					Channel ch;
					
					// Field layout of 2W: booth at 3, desk at 7, channel type at 9 (1 digit),
					// channel number at 10, and channel-to-channel at 15.
					boothNumber = GetNumber(command, 3, 2);
					GetNumber(command, 5, 2);
					deskNumber = GetNumber(command, 7, 2);
					channelType = GetNumber(command, 9, 1);
					channelNumber = GetNumber(command, 10, 2);					
					GetNumber(command, 14, 1);
					channelToChannel = GetNumber(command, 15, 2);
					
					ch = GetChannel(channelNumber);

					// An unknown channel number gives a null channel, which is passed on to the
					// booth and desk as is.
					if (boothNumber <= m_boothList.Count)
					{
						Booth b = (Booth)m_boothList[(int)(boothNumber - 1)];
						if (b != null)
						{
							b.Channel = ch;
							b.SetDesk(this, deskNumber, channelType, ch, channelToChannel);
						}
					}
				}
				else
				{
					return false;
				}
				return true;
			}
			catch(Exception ex)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInTis exception error", ex.ToString());
			}
			return false;
		}
		// Command format
		// $IDddddtttttttt	unit ID, data and command
		//		byte 1	= boothNo[5:0] 	| code[1:0] (b01)
		//		byte 2	= deskNo[3:0]	| cmd[3]
		//		byte 3	= cmd[2:0]		| D0[4]
		//		byte 4	= D0[3:0] 		| D1[3:0]
		//		byte 5	= D2[3]			
		//
		private string FormatTISNetworkCommandEmulation(int boothNumber, int deskNumber, int command, int data1, int data2, int data3)
		{
			string strCommand = "";
			try
			{
				ushort value = 0;
				// code
				value = 0x4000;
				// booth number
				value |= (ushort)((boothNumber & 0x3F) << 4);
				// desk number
				value |= (ushort)(deskNumber & 0x0F);
				// Each word is written as 4 lowercase hex digits, so the result is always 20
				// characters. For example, booth 3 and desk 2 give 0x4000|0x30|0x2 = "4032".
				strCommand += value.ToString("x4");
				// The command goes in the high byte, e.g. 48 becomes "3000". data3 is shifted the
				// same way.
				value = (ushort)(command << 8);
				strCommand += value.ToString("x4");
				strCommand += data1.ToString("x4");
				strCommand += data2.ToString("x4");
				value = (ushort)(data3 << 8);
				strCommand += value.ToString("x4");
			}
			catch(Exception ex)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInTis exception error", ex.ToString());
			}
			return strCommand;
		}
		/// <summary>
		/// ToggleMicrophone.
		/// </summary>
		/// <param name="boothNumber"></param>
		/// <param name="deskNumber"></param>
		/// <param name="channelType"></param>
		public void ToggleMicrophone(int boothNumber, int deskNumber, int channelType)
		{
			try
			{
				Desk desk = GetDesk(boothNumber, deskNumber);
				if (desk != null)
				{
					// enable TTMS to TIS control
					m_tcpTIS.Command("0N0"); // enabled
					
					// If the desk is off, or is already on the requested channel type, command 48
					// is sent with the type's low bit. Otherwise 49 (type 0) or 50 (other types)
					// is sent.
					if (!desk.IsOn || channelType == desk.ChannelType)
					{
						// not on, go open it
						// format: [desk #][command #][data #1[ [data #2][data #3]
						m_tcpTIS.Command("0c" + FormatTISNetworkCommandEmulation((ushort)boothNumber, (ushort)deskNumber,
																	48, 0, channelType & 0x01, 0));
					}
					else
					{
						m_tcpTIS.Command("0c" + FormatTISNetworkCommandEmulation((ushort)boothNumber, (ushort)deskNumber,
							(channelType == 0) ? 49 : 50, 0, 0, 0));
					}
				}
			}
			catch(Exception ex)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInTis exception error", ex.ToString());
			}
		}
		/// <summary>
		/// Notify.
		/// </summary>
		public void Notify(FlexArgList args, int boothNumber, int deskNumber, string eventName, string info)
		{
			// Booth and desk numbers are always appended, so a passed-in list must not already
			// contain them.
			if (args == null)
				args = new FlexArgList();

			args.Add(ARG_BOOTHNUMBER, boothNumber.ToString());
			args.Add(ARG_DESKNUMBER, deskNumber.ToString());

			// signal pulse out
			m_iFlexPlugIn.FlexPlugInEvent(this, eventName, args, info);
		}
		/// <summary>
		/// NotifyRelay.
		/// </summary>
		public void NotifyRelay(int boothNumber, int relay)
		{
			try
			{
				FlexArgList args;
				// The message text uses the stored m_boothNumber and m_relay, not the boothNumber
				// and relay parameters; only the arguments carry the passed values.
				lock(m_relay)
				{
					lock(m_boothNumber)
					{
						args = new FlexArgList();
						args.Add(ARG_RELAY, relay.ToString());
						Notify(args, boothNumber, 0, EVENT_RELAY, "Booth '" + m_boothNumber + "' is set to relay '" + m_relay +"'.");
					}
				}
			}
			catch(Exception ex)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInTis exception error", ex.ToString());
			}
		}
		/// <summary>
		/// NotifyDesk.
		/// </summary>
		public void NotifyDesk(int boothNumber, int deskNumber, int channelNumber, string channelLanguage, bool b_on, int channelType)
		{
			try
			{
				FlexArgList args;
				lock(m_boothNumber)
				{
					lock(m_deskNumber)
					{
						lock(m_channelType)
						{
							args = new FlexArgList();
							// Each call raises two events: mic on/off carrying the channel
							// arguments, then channel A (type 0) or B (any other type) carrying
							// only booth and desk.
							args.Add(ARG_CHANNELTYPE, channelType.ToString());
							args.Add(ARG_CHANNELNUMBER, channelNumber.ToString());
							args.Add(ARG_CHANNELLANGUAGE, channelLanguage.ToString());
							// The message text shows the stored booth and desk fields, not the
							// parameters.
							Notify(args, boothNumber, deskNumber, b_on ? EVENT_MICON : EVENT_MICOFF,"Microphone " + m_boothNumber + "/" + m_deskNumber + " is " + (b_on ? "ON." : "OFF."));
							Notify(null, boothNumber, deskNumber, channelType == 0 ? EVENT_CHANNELA : EVENT_CHANNELB, "Desk '" + m_deskNumber + "' in booth '" + m_boothNumber + "' is set to channel type '" + (channelType == 0 ? "A" : "B") + "'.");
						}
					}
				}
			}
			catch(Exception ex)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInTis exception error", ex.ToString());
			}
		}
		/// <summary>
		/// RefreshDesk. Update handled desk to plugin behaviors.
		/// </summary>
		public void RefreshDesk(int boothNumber, int deskNumber)
		{
			try
			{
				if (boothNumber <= 0 || boothNumber > m_boothList.Count)
				{
					m_iFlexPlugIn.FlexPlugInError(this, "Application error", "Wrong booth number '" + boothNumber + "' passed to method 'RefreshDesk'.");
					return;
				}
				Booth booth = (Booth)m_boothList[(int)(boothNumber - 1)];
				// Both booth and desk must be in range 1..count; otherwise the error is reported
				// and no event is raised.
				if (deskNumber <= 0 || deskNumber > booth.DeskCount)
				{
					m_iFlexPlugIn.FlexPlugInError(this, "Application error", "Wrong desk number '" + deskNumber + "' passed to method 'RefreshDesk' for booth '" + boothNumber + "'.");
					return;
				}
				bool b_On = false;
				int channelType = 0, channelNumber = -1;
				string channelLanguage = "";
				Desk desk = booth.GetDesk(deskNumber);
				if (desk != null)
				{
					// A desk without a channel is reported as off, with channel -1, type 0 and
					// empty language.
					if (desk.Channel != null)
					{
						channelType = desk.ChannelType;
						channelNumber = desk.Channel.ChannelNumber;
						channelLanguage = desk.Channel.Language;
						b_On = true;
					}
				}
				NotifyDesk(boothNumber, deskNumber, channelNumber, channelLanguage, b_On, channelType);
			}
			catch(Exception ex)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInTis exception error", ex.ToString());
			}
		}

		/// <summary>
		/// EnableLogging. Enables command logging.
		/// </summary>
		/// <param name="loggingFile"></param>
		public void EnableLogging(string loggingFile)
		{
			try
			{
				m_tcpTIS.SetLogging(loggingFile);
			}
			catch(Exception ex)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInTis exception error", ex.ToString());
			}
		}
		/// <summary>
		/// DisableLogging. Disables command logging.
		/// </summary>
		public void DisableLogging()
		{
			try
			{
				m_tcpTIS.SetLogging(null);
			}
			catch(Exception ex)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInTis exception error", ex.ToString());
			}
		}

		///////////////////////////////////////////////////////////////////
		///                                                             ///
		///   ITcpOBDAVIO                                                   ///
		///                                                             ///
		///////////////////////////////////////////////////////////////////
		///////////////////////////////////////////////////////////////////
		///                                                             ///
		///   TCP CONNECTION EVENTS                                     ///
		///                                                             ///
		///////////////////////////////////////////////////////////////////
		//
		/// <summary>
		/// TcpOBDAVIOConnected. 
		/// TCP connection was attempted. To detect rejected connection. 
		/// Event is thread-seensitive, be fast and make no action that takes long time.
		/// </summary>
		public bool TcpOBDAVIOConnected(TcpOBDAVIO tcpOBDAVIO)
		{
			// check third parties connection
			if (!m_tcpTIS.Command("20I9999".ToString()))
			{
				m_tcpTIS.Close();
				return false;
			}
			// signal pulse out
			m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_CONNECTED, null, "Connected to the server.");

			// get all configuration data
			m_tcpTIS.Command(TIS_CMD_NR_OF_BOOTHS_DESKS.ToString());
			m_tcpTIS.Command(TIS_CMD_ALLDESKS.ToString());
			m_tcpTIS.Command(TIS_CMD_ALLCHANNELS.ToString());

			// ask for TIS events
			m_tcpTIS.Command(TIS_CMD_TIS_DATA.ToString());
			
			return true;
		}
		/// <summary>
		/// TcpOBDAVIODisconnected.
		/// TCP connection was closed. For cleaning up.
		/// Event is thread-seensitive, be fast and make no action that takes long time.
		/// </summary>
		public bool TcpOBDAVIODisconnected(TcpOBDAVIO tcpOBDAVIO)
		{
			// signal pulse out
			m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_DISCONNECTED, null, "Disconnected from the server.");
			return true;
		}
		
		/// <summary>
		/// TcpOBDAVIOCommandIn.
		/// TCP connection data packet received, return complete command packet.
		/// Event is thread-seensitive, be fast and make no action that takes long time.
		/// </summary>
		public bool TcpOBDAVIOCommandIn(TcpOBDAVIO tcpOBDAVIO, string command)
		{
			FlexArgList args = new FlexArgList();
			args.Add("CommandIn", command);
			// The raw command is echoed to the host before parsing; the return value is false for
			// unrecognised codes or parse errors.
			m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_COMMANDIN, args, "Received command from the server.");
			return ProcessCommand(command);
		}
		/// <summary>
		/// TcpOBDAVIOCommandOut.
		/// TCP connection data packet sent, return sent command.
		/// Event is thread-seensitive, be fast and make no action that takes long time.
		/// </summary>
		public bool TcpOBDAVIOCommandOut(TcpOBDAVIO tcpOBDAVIO, string command)
		{
			FlexArgList args = new FlexArgList();
			args.Add("CommandOut", command);
			m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_COMMANDOUT, args, "Received command from the server.");
			return true;
		}

	
		///////////////////////////////////////////////////////////////////
		///                                                             ///
		///   ERROR EVENTS                                              ///
		///                                                             ///
		///////////////////////////////////////////////////////////////////
		//
		/// <summary>
		/// TcpOBDAVIOError.
		///	Error report event which can be logged.
		///	Event is thread-seensitive, be fast and make no action that takes long time.
		/// </summary>
		public bool TcpOBDAVIOError(TcpOBDAVIO tcpOBDAVIO, string error, string info)
		{
			// Only info is forwarded; the error argument is not passed to the host.
			m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInTis error", info);
			return true;
		}
	}
}
