using System;

namespace FlexPlugIn
{
	/// <summary>
	/// Summary description for TmsChannel.
	/// </summary>
	public class TMSChannel
	{
		// Declaration.
		private int m_id;								// Channel ID number
		/// <summary>
		/// May be empty when the channel has no ISO code.
		/// </summary>
		private string m_ISOLabel;						// ISO code that identify the channel (can be empty)												
		private string m_label;							// Channel label (used in floor when requested)

		// Properties
		public int ID	{get{return m_id;} set{m_id = value;}}
		public string ISOLabel	{get{return m_ISOLabel;} set{m_ISOLabel = value;}}
		public string Label	{get{return m_label;} set{m_label = value;}}
		/// <summary>
		/// Constructor.
		/// </summary>
		public TMSChannel(int id, string ISOLabel, string Label)
		{
			m_id = id;
			m_ISOLabel = ISOLabel;
			m_label = Label;
		}
	}
	/// <summary>
	/// Summary description for TmsAux.
	/// </summary>
	public class TMSAux
	{
		// Declarations.
		private int m_type;								// Device type, the index in the enum
		private int m_port;								// Port number
		/// <summary>
		/// 0 means off and 1 means on.
		/// </summary>
		private int m_status;							// Input status (0 is offor 1 on)
		/// <summary>
		/// 0 to 100 percent.
		/// </summary>
		private int m_volume;							// Current volume (in percent, 0-100)
		private int m_chan;								// Channel in which the device is muted

		/// <summary>
		/// Constructor.
		/// </summary>
		public TMSAux(int port)
		{
			// Only the port is set; type, status, volume and channel stay 0.
			m_port = port;
		}

		public TMSAux(int type, int port, int status, int volume, int chan)
		{
			m_type = type;
			m_port = port;
			m_status = status;
			m_volume = volume;
			m_chan = chan;
		}

		// Properties
		public int Type {get{return m_type;} set{m_type=value;}}
		public int Port {get{return m_port;} set{m_port=value;}}
		public int Status {get{return m_status;} set{m_status=value;}}
		public int Volume {get{return m_volume;} set{m_volume=value;}}
		public int Chan {get{return m_chan;} set{m_chan=value;}}
	}
	/// <summary>
	/// Summary description for TmsValues.
	/// </summary>
	public class TmsParams
	{
		private const int MAX_PRESIDENTS = 50;

		private TMSMICRO_MODE m_microMode;
		private int m_volumeFloor;						// Current floor volume set at DSP (in percent, 0-100)
		private int m_volumeSpeakers;					// Current speaker volume set at DSP (in percent, 0-100)
		private int m_MaxMicUp;							// Max number of microphones on at the same time
		private int m_MaxMicReq;						// Max number of requests
		private int m_limiterGain;						// Noise cancellation value (0-100 %)
		private int m_GainReduction;					// Gain reduction value in dB
		/// <summary>
		/// Only -1, 0, 1 or 2 are listed as valid.
		/// </summary>
		private int m_RfFreq;							// Wireless frequency (-1, 0, 1 or 2)
		/// <summary>
		/// Only 0 to 4 are listed as valid.
		/// </summary>
		private int m_RfRoomSize;						// Wireless room size (0, 1, 2, 3 or 4)
		private string m_CpuName;						// Computer name
		private string m_CpuIpAddress;					// Computer IP address
		private string m_CpuSubnetMask;					// Computer subnet mask
		private string m_CpuMacAddress;					// Computer mac address
		private string m_CpuTcpPort;					// TCP Port
		private string m_sysSerialNmbr;					// Serial number						
		private string m_sysModelName;					// Model name
		private string m_sysHardwareVersion;			// Console hardware version
		private string m_sysBootVersion;				// Bootstrap version
		private string m_sysFirmwareVersion;			// Firmware version
		private string m_sysFpgaVersion;				// FPGA version
		private string m_sysRfHardware1Version;			// Wireless hardware 1 version
		private string m_sysRfHardware2Version;			// Wireless hardware 2 version
		private string m_sysRfSoft1Version;				// Wireless software 1 version
		private string m_sysRfSoft2Version;				// Wireless software 2 version
		private int m_microStateUpdate;					// Update counter, incr if at least one micro's state has been modified.

		/// <summary>
		/// Contains the presidents badge number.
		/// </summary>
		public int[] m_presidents = new int[MAX_PRESIDENTS]; // List of preseidents id badges

		public TMSMICRO_MODE MicroMode	{get{return m_microMode;} set{m_microMode = value;}}
		public int VolumeFloor	{get{return m_volumeFloor;} set{m_volumeFloor = value;}}
		public int VolumeSpeakers	{get{return m_volumeSpeakers;} set{m_volumeSpeakers = value;}}
		public int MaxMicUp	{get{return m_MaxMicUp;} set{m_MaxMicUp = value;}}
		public int MaxMicRequest	{get{return m_MaxMicReq;} set{m_MaxMicReq = value;}}
		public int LimiterGain	{get{return m_limiterGain;} set{m_limiterGain = value;}}
		public int GainReduction	{get{return m_GainReduction;} set{m_GainReduction = value;}}
		public int RfFreq	{get{return m_RfFreq;} set{m_RfFreq = value;}}
		public int RfRoomSize	{get{return m_RfRoomSize;} set{m_RfRoomSize = value;}}
		public string CpuName	{get{return m_CpuName;} set{m_CpuName = value;}}
		public string CpuIpAddress	{get{return m_CpuIpAddress;} set{m_CpuIpAddress = value;}}
		public string CpuSubnetMask	{get{return m_CpuSubnetMask;} set{m_CpuSubnetMask = value;}}
		public string CpuMacAddress	{get{return m_CpuMacAddress;} set{m_CpuMacAddress = value;}}
		public string CpuTcpPort	{get{return m_CpuTcpPort;} set{m_CpuTcpPort = value;}}
		public string SysSerialNmbr	{get{return m_sysSerialNmbr;} set{m_sysSerialNmbr = value;}}
		public string SysModelName	{get{return m_sysModelName;} set{m_sysModelName = value;}}
		public string SysHardwareVersion	{get{return m_sysHardwareVersion;} set{m_sysHardwareVersion = value;}}
		public string SysBootVersion	{get{return m_sysBootVersion;} set{m_sysBootVersion = value;}}
		public string SysFirmwareVersion	{get{return m_sysFirmwareVersion;} set{m_sysFirmwareVersion = value;}}
		public string SysFpgaVersion	{get{return m_sysFpgaVersion;} set{m_sysFpgaVersion = value;}}
		public string SysRfHardware1Version	{get{return m_sysRfHardware1Version;} set{m_sysRfHardware1Version = value;}}
		public string SysRfHardware2Version	{get{return m_sysRfHardware2Version;} set{m_sysRfHardware2Version = value;}}
		public string SysRfSoft1Version	{get{return m_sysRfSoft1Version;} set{m_sysRfSoft1Version = value;}}
		public string SysRfSoft2Version	{get{return m_sysRfSoft2Version;} set{m_sysRfSoft2Version = value;}}
		/// <summary>
		/// Every read returns the current value and then increments it, so two reads in a row give,
		/// e.g., 0 and then 1.
		/// </summary>
		public int MicroStateUpdate {get{return m_microStateUpdate++;}}
	}
}
