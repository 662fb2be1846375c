using System;

namespace FlexPlugIn
{
	/// <summary>
	/// Used to handle audio stream parameters
	/// </summary>
	public class AudioChannel
	{
		/// <summary>
		/// Channel number
		/// </summary>
		private int m_channel;
		/// <summary>
		/// Mircophone number
		/// </summary>
		private int m_micro;
		/// <summary>
		/// IP address
		/// </summary>
		private string m_address;
		/// <summary>
		/// Port number
		/// </summary>
		private int m_port;

		/// <summary>
		/// The channel number of this stream.
		/// </summary>
		public int Channel
		{
			set
			{
				m_channel = value;
			}
			get
			{
				return m_channel;
			}
		}
		/// <summary>
		/// The microphone that has allocated this channel.
		/// </summary>
		public int Micro
		{
			set
			{
				m_micro = value;
			}
			get
			{
				return m_micro;
			}
		}
		/// <summary>
		/// The current ip address this plugin is streaming to.
		/// </summary>
		public string Address
		{
			set
			{
				m_address = value;
			}
			get
			{
				return m_address;
			}
		}
		/// <summary>
		/// The port this stream is streaming to.
		/// </summary>
		public int Port
		{
			set
			{
				m_port = value;
			}
			get
			{
				return m_port;
			}
		}

		public AudioChannel(int channel, int micro, string address, int port)
		{
			m_channel = channel;
			m_micro = micro;	
			m_address = address;
			m_port = port;
		}
	}
	/// <summary>
	/// This list keeps track of the allocation of audio channels for microphones.
	/// </summary>
	public class AudioChannelList
	{
		/// <summary>
		/// Maximum number of channels that are passed on to the event managers
		/// </summary>
		public const int CHANNELS = 8;
		/// <summary>
		/// Contains a null pointer or an entry of the allocated microphone for that channel.
		/// </summary>
		private AudioChannel[] m_list;
		private string m_address;
		private int m_portBase;
		/// <summary>
		/// Address of the server
		/// </summary>
		public string Address
		{
			set
			{
				m_address = value;
			}
			get
			{
				return m_address;
			}
		}
		/// <summary>
		/// The current port base. Port numbering starts at this number and goes to to this number + CHANNELS (8).
		/// </summary>
		public int PortBase
		{
			set
			{
				m_portBase = value;
			}
			get
			{
				return m_portBase;
			}
		}
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="address">Initial address, at this moment received from the tms</param>
		/// <param name="portBase">Initial port base, at this moment received from the tms</param>
		public AudioChannelList(String address, int portBase)
		{
			m_address = address;
			m_portBase = portBase;
			// One slot per channel. A null slot is free; at most CHANNELS microphones can hold a
			// channel at once.
			m_list = new AudioChannel[AudioChannelList.CHANNELS];
			for (int i = 0; i < AudioChannelList.CHANNELS; i++)
			{
				m_list[i] = null;
			}
		}
		/// <summary>
		/// Finds the channel allocated by this microphone.
		/// </summary>
		/// <param name="micro"></param>
		/// <returns>Null when nothing is found in the list or the found audio channel</returns>
		public AudioChannel ChannelGet(int micro)
		{
			// This returns the first slot held by this microphone, or null.
			for (int i = 0; i < CHANNELS; i++)
			{
				if (null != m_list[i] && (micro == m_list[i].Micro))
				{
					return m_list[i];
				}
			}
			return null;
		}

		/// <summary>
		/// The microphone allocates one of the free channels.
		/// </summary>
		/// <param name="micro"></param>
		/// <returns>The audio channel it has obtained. Null when there are no channels are left to allocate.</returns>
		public AudioChannel ChannelAllocate(int micro)
		{
			// The lowest free slot is taken first. Allocation does not check whether the
			// microphone already holds a slot.
			for (int i = 0; i < CHANNELS; i++)
			{
				if (null == m_list[i])
				{
					// Channel numbers are 1-based, while ports are the base plus the 0-based slot.
					// Example: slot 2 with base 5000 gives channel 3 on port 5002. Address and
					// port are copied at allocation, so later changes to Address or PortBase do
					// not affect channels already held.
					m_list[i] = new AudioChannel(i+1, micro, m_address, m_portBase+i);
					return m_list[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Releases the channel this microphone had.
		/// </summary>
		/// <param name="micro"></param>
		/// <returns>The released channel</returns>
		public AudioChannel ChannelRelease(int micro)
		{
			for (int i = 0; i < CHANNELS; i++)
			{
				// Only the first slot held by the microphone is freed.
				if (null != m_list[i] && m_list[i].Micro == micro)
				{
					AudioChannel ac = m_list[i];
					m_list[i] = null;
					return ac;
				}
			}
			return null;
		}

	}



}
