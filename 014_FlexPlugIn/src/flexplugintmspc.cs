using System;
using System.Collections;
using System.Windows.Forms;
using System.Timers;

using FlexInterop;

namespace FlexPlugIn
{
	/// <summary>
	/// The implementation of the FLEX plugin communicating with the TMS.
	/// This command sends the commands to a PC simulation. It is also inherited by the DM43x version, so this version serves as a base for the final one.
	/// </summary>
	public class FlexPlugInTmsPC : FlexPlugInTms
	{
		// all microphones that are allowed to speak
		private ArrayList m_micListON;
		// all microphones that have requested for permission to speak but not active
		private ArrayList m_micListRequest;
		// The channels of the streams that will be output for this
		private AudioChannelList m_audioChannelList;

		/// <summary>
		/// Construtor: called by the instance constructor
		/// </summary>
		public FlexPlugInTmsPC(IFlexPlugIn iFlexPlugIn, Control parentControl) : base(iFlexPlugIn, parentControl)
		{
			// Any exception while building the lists is reported through FlexPlugInError and not
			// thrown, so the object can exist with null lists.
			try
			{
				m_micListON = new ArrayList();
				m_micListRequest = new ArrayList();
				// The channel list starts with no address and port base 0. Streaming stays
				// disabled until Start supplies a non-empty address.
				m_audioChannelList = new AudioChannelList(null, 0);
					
				// This is raised only after all three lists exist. Connected always returns true
				// for this class.
				m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_CONNECTED, null, "Connected to the microphone manager.");

				return;
			}
			catch (Exception exc)
			{
				// Should not occur because only internal plugin-code
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTmsPC.FlexPlugInTmsPC", exc.ToString());
			}
			return;
		}

		/// <summary>
		/// This must return a type name.
		/// </summary>
		public override string Type()
		{
			return "tmsPC";
		}

		public override string Version()
		{
			return "0.01 - 2008/12/02";
		}

		public override string Author()
		{
			return "XYZ";
		}

		public override string Description()
		{
			return "Flex plugin - TMS control";
		}
		/// <summary>
		/// The current ip address this plugin is streaming to.
		/// </summary>
		public string StreamingAddress
		{
			set
			{
				m_audioChannelList.Address = value;
			}
			get
			{
				return m_audioChannelList.Address;
			}
		}
		/// <summary>
		/// The current port the first stream is streaming to. The others ports follow on in the range that belongs to the plugin.
		/// </summary>
		public int StreamingPortBase
		{
			set
			{
				m_audioChannelList.PortBase = value;
			}
			get
			{
				return m_audioChannelList.PortBase;
			}
		}

		/// <summary>
		/// The plugin is destroyed when the main program closes
		/// </summary>
		/// <returns>true</returns>
		public override bool Dispose()
		{
			try
			{
				// Stop is called on close. Its exceptions are reported, not thrown, and true is
				// always returned.
				this.Stop();
			}
			catch (Exception exc)
			{
				// Should not occur because only internal plugin-code
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTmsPC.Dispose", exc.ToString());
			}
			return true;
		}

		/// <summary>
		/// Is there a possibility to communicate
		/// </summary>
		/// 
		public override bool Connected { get { return true; } }

		/// <summary>
		/// Starts the plugin.
		/// The configuration holds the streaming address and optionally the port base, separated by a colon.
		/// </summary>
		/// <param name="config">address[:portbase]</param>
		/// <returns>Success</returns>
		public override bool Start(string config)
		{
			const char SEP = ':';

			char[] sep = {SEP};

			try
			{
				// A null config leaves the address and port base unchanged. An empty config sets
				// an empty address, which disables streaming.
				if (config != null)
				{
					string[] split = config.Split(sep);
					StreamingAddress = split[0];
					int port;
					if ((split.Length > 1) && Int32.TryParse(split[1], out port))
					{
						StreamingPortBase = port;
					}
				}
			}
			catch(Exception exc)
			{
				throw exc;
			}
			return true;
		}

		/// <summary>
		/// Transform the microphone states into the form they are sent to the server.
		/// </summary>
		/// <returns>List of sync microphone states</returns>
		public override EventSyncList CreateSynchronizeList()
		{
			EventSyncList esl;
			try
			{
				// The base may return null, so an empty list is created to add the stream entries
				// to.
				esl = base.CreateSynchronizeList();
				if (esl == null)
				{
					esl = new EventSyncList();
				}
				// Stream config and stream entries are added only when an address is set, matching
				// the check in NotifyMicrophoneStreaming.
				if ((null != StreamingAddress) && (StreamingAddress.Length > 0))
				{
					esl.Add(EVENT_MICSTREAMCONFIG, "Address", StreamingAddress, "PortBase", StreamingPortBase.ToString(), "Channels", AudioChannelList.CHANNELS.ToString());
					// add micstreamon for all speakers with a stream
					AudioChannel ac;
					// ChannelGet searches by microphone number, so the microphones that are on are
					// looked up.
					foreach (int i in m_micListON)
					{
						ac = m_audioChannelList.ChannelGet(i);
						if (ac != null)
						{
							esl.Add(EVENT_MICSTREAMON, "Micro", ac.Micro.ToString(), "Address", ac.Address, "Port", ac.Port.ToString(), "Channel", ac.Channel.ToString());
						}
					}
				}
			}
			catch(Exception exc)
			{
				throw exc;
			}
			return esl;
		}

		public override bool SetMicrophoneMode(string mode)
		{
			// Nothing is changed when the base rejects the mode. Otherwise requests are cleared
			// first, then every ON microphone is reported OFF.
			if (base.SetMicrophoneMode(mode))
			{
				ClearAllRequests();
				// all who are on are off now
				foreach (int i in m_micListON)
				{
					// With true, the base can suppress the event when the microphone was already
					// OFF.
					RememberMicrophoneState(i, TmsMicro.TMSMICRO_STATE.OFF, EVENT_MICOFF, true);
				}
				// The list is cleared only after the loop, because changing an ArrayList during
				// foreach throws.
				m_micListON.Clear();
				return true;
			}
			return false;
		}

		/// <summary>
		/// A microphone state has changed for this microphone
		/// A stream will start or stop depending on incoming state.
		/// </summary>
		/// <param name="micro">number of this microphone</param>
		/// <param name="streamEvent">streamon or streamoff</param>
		/// <param name="info">extra information for debugging</param>
		private void NotifyMicrophoneStreaming(int micro, string streamEvent, string info)
		{
			try
			{
				// Without an address no channel is allocated or released. A microphone switched on
				// then keeps no channel even after an address is set later.
				if ((null == StreamingAddress) || (0 >= StreamingAddress.Length))
				{
					return;
				}

				FlexArgList argList;
				AudioChannel ac;

				if (EVENT_MICSTREAMON == streamEvent)
				{
					// This returns null when all CHANNELS slots are taken; no stream event is
					// raised then.
					ac = m_audioChannelList.ChannelAllocate(micro);
				}
				else
				{
					// This returns null when the microphone held no channel, so a second OFF
					// raises no stream-off event.
					ac = m_audioChannelList.ChannelRelease(micro);
				}

				if (null == ac)
				{
					return;
				}

				argList = new FlexArgList();
				// the values in the argList are not used, but may be useful for debugging
				argList.Add("Micro", ac.Micro.ToString());
				argList.Add("Address", ac.Address);
				argList.Add("Port", ac.Port.ToString());
				argList.Add("Channel", ac.Channel.ToString());

				m_iFlexPlugIn.FlexPlugInEvent(this, streamEvent, argList, "Microphone " + micro.ToString() + " " + info);
			}
			catch(Exception exc)
			{
				// catch connection exceptions
				throw exc;
			}
			return;
		}

		/// <summary>
		/// Update the microphone state to the intruded state.
		/// This function will determine if the event is to be sent to the event manager.
		/// It will not sent the event again if nothing changed for this variable.
		/// </summary>
		/// <param name="number">microphone number</param>
		/// <param name="state">new state</param>
		/// <param name="micEvent">new state name, will be the eventname if some change has occured</param>
		/// <param name="b_checkStateBeforeNotifying">Use this false to force a new notification of the state</param>
		/// <returns>true if the state had changed</returns>
		public override bool RememberMicrophoneState(int number, TmsMicro.TMSMICRO_STATE state, string micEvent, bool b_checkStateBeforeNotifying)
		{
			try
			{

				// Streaming changes only when the base reports a real state change. ON allocates a
				// channel; any other state, including REQUEST, releases one.
				if (base.RememberMicrophoneState(number, state, micEvent, b_checkStateBeforeNotifying))
				{
					if (TmsMicro.TMSMICRO_STATE.ON == state)
					{
						NotifyMicrophoneStreaming(number, EVENT_MICSTREAMON, "starts streaming");
					}
					else
					{
						NotifyMicrophoneStreaming(number, EVENT_MICSTREAMOFF, "stops streaming");
					}
					return true;
				}
			}
			catch(Exception exc)
			{
				// Should not occur because only internal plugin-code
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInTms.RememberMicrophoneState", exc.ToString());
			}
			return false;
		}

		/// <summary>
		/// Switch the state of the microphone
		/// </summary>
		/// <param name="id">id is the id of the menu that is clicked on</param>
		/// <param name="micro">number is the number of the microphone this is about</param>
		/// <param name="b_overruleRequest">always allow the microphone to speak, or set it off when it is on</param>
		public override void ToggleMicrophone(int id, int micro, bool b_overruleRequest)
		{
			bool b_isON = false;
			// Membership is tested once, before any list is changed, so both flags describe the
			// state before this press.
			foreach (int i in m_micListON)
			{
				if (i == micro)
				{
					b_isON = true;
					break;
				}
			}
			// check if the microphone had requested for the mic before press of the menu button
			bool b_isRequested = false;
			foreach (int i in m_micListRequest)
			{
				if (i == micro)
				{
					b_isRequested = true;
					break;
				}
			}

			TmsMicro.TMSMICRO_STATE newMicState;
			// Overrule request means always allow the microphone to speak, unless it is already on, then it is set off.
			if (b_overruleRequest)
			{
				if (b_isON)
				{
					newMicState = TmsMicro.TMSMICRO_STATE.OFF;
				}
				else
				{
					newMicState = TmsMicro.TMSMICRO_STATE.ON;
				}
			}
			else
			{
				// same as overrule except for the filters
				newMicState = TmsMicro.TMSMICRO_STATE.OFF;
				// only overrule when in that mode
				switch (m_tmsParams.MicroMode)
				{
					// Without overrule, a press in NO_REQUEST mode changes nothing.
					case TMSMICRO_MODE.NO_REQUEST : return;
					case TMSMICRO_MODE.REQUEST :
						if (b_isON == true)
						{
							newMicState = TmsMicro.TMSMICRO_STATE.OFF;
						}
						else if (true == b_isRequested)
						{
							// A second request is ignored for the moment
							newMicState = TmsMicro.TMSMICRO_STATE.OFF;
						}
						else
						{
							// Could delay the request. Some time to let the bandwidth recover
							newMicState = TmsMicro.TMSMICRO_STATE.REQUEST;
						}
						break;
					case TMSMICRO_MODE.REQUEST_NO_CLEAR :
						if (b_isON == true)
						{
							// ignore request
							return;
						}
						else
						{
							// Could delay the request. Some time to let the bandwidth recover
							newMicState = TmsMicro.TMSMICRO_STATE.REQUEST;
						}
						break;
					case TMSMICRO_MODE.DIRECT :
					case TMSMICRO_MODE.FIFO :
					case TMSMICRO_MODE.GROUP1 :
					case TMSMICRO_MODE.GROUP2 :
					case TMSMICRO_MODE.GROUP3 :
					case TMSMICRO_MODE.GROUP4 :
					case TMSMICRO_MODE.OVERRIDE :
						if (b_isON == true)
						{
							newMicState = TmsMicro.TMSMICRO_STATE.OFF;
						}
						else
						{
							newMicState = TmsMicro.TMSMICRO_STATE.ON;
						}
						break;
				}
			}
			switch (newMicState)
			{
				case TmsMicro.TMSMICRO_STATE.OFF:
					// OFF removes the microphone from both lists and always notifies. The base
					// decides whether an event is actually sent.
					if (b_isON == true)
					{
						m_micListON.Remove(micro);
					}
					if (b_isRequested == true)
					{
						m_micListRequest.Remove(micro);
					}
					// Inform the event manager the microphone is off
					RememberMicrophoneState(micro, TmsMicro.TMSMICRO_STATE.OFF, EVENT_MICOFF, true);
					break;
				case TmsMicro.TMSMICRO_STATE.REQUEST:
					// Moving an ON microphone to REQUEST is not reached through the modes above.
					// If it happens, the microphone leaves the ON list without an OFF notification
					// here.
					if (b_isON == true)
					{
						m_micListON.Remove(micro);
					}
					if (b_isRequested == false)
					{
						m_micListRequest.Add(micro);
						// Inform the event manager the microphone has requested
						RememberMicrophoneState(micro, TmsMicro.TMSMICRO_STATE.REQUEST, EVENT_MICREQUEST, true);
					}
					break;
				case TmsMicro.TMSMICRO_STATE.ON:
					if (b_isON == false)
					{
						// ON is capped at CHANNELS so every ON microphone can hold a stream
						// channel. When the list is full the press is ignored and any request
						// stays queued.
						if (m_micListON.Count >= AudioChannelList.CHANNELS)
						{
							break;
						}
						if (b_isRequested == true)
						{
							// The request is cleared when the microphone is on
							m_micListRequest.Remove(micro);
						}
						m_micListON.Add(micro);
						// Inform the event manager the microphone is on
						RememberMicrophoneState(micro, TmsMicro.TMSMICRO_STATE.ON, EVENT_MICON, true);
					}
					break;
			}
		}
		/// <summary>
		/// method from plugin interface.
		/// Do not do anything in this case, DM43x plugin does these actions.
		/// </summary>
		/// <param name="id"></param>
		/// <param name="micro"></param>
		/// <param name="b_on"></param>
		public override void SwitchMicrophone(int id, int micro, bool b_on)
		{
			return;
		}

		/// <summary>
		/// method from plugin interface.
		/// Do not do anything in this case, DM43x plugin does these actions.
		/// </summary>
		public override void Localize(int id, bool b_on)
		{
			return;
		}

		/// <summary>
		/// Clears the request for this microphone
		/// When no listed, the state is not changed. When it is in the list, an event is sent that this one is OFF now.
		/// </summary>
		/// <param name="Number">The mic that has its request cleared</param>
		public override void ClearRequest(int Number)
		{
			// The number leaves m_micListRequest, so a later ToggleMicrophone requests again.
			if (m_micListRequest.Contains(Number))
			{
				m_micListRequest.Remove(Number);
				// Inform the event manager the microphone is off
				RememberMicrophoneState(Number, TmsMicro.TMSMICRO_STATE.OFF, EVENT_MICOFF, true);
			}
			return;
		}

		/// <summary>
		/// Clears all requests.
		/// This may cause events for all microphones that are in the list to the event manager.
		/// </summary>
		public override void ClearAllRequests()
		{
			// Each waiting microphone is reported OFF before the list is emptied. The list is
			// cleared after the loop so foreach does not fail.
			foreach (int i in m_micListRequest)
			{
				RememberMicrophoneState(i, TmsMicro.TMSMICRO_STATE.OFF, EVENT_MICOFF, true);
			}
			m_micListRequest.Clear();
			return; 
		}

		/// <summary>
		/// Clears all microphones @see ToggleMicrophone
		/// </summary>
		public override void ClearAllONs(bool b_presidentsAlso)
		{
			// Every ON microphone is reported OFF, which also releases its stream channel through
			// RememberMicrophoneState.
			foreach (int i in m_micListON)
			{
				RememberMicrophoneState(i, TmsMicro.TMSMICRO_STATE.OFF, EVENT_MICOFF, true);
			}
			m_micListON.Clear();
			return; 
		}

	} // class FlexPlugInTmsPC
}
