namespace FlexPlugIn
{
	/// <summary>
	/// Summary description for TmsMicro.
	/// </summary>
	public class TmsMicro
	{
		// Declaration.
		private int m_number;								// Microphone number	

		/// <summary>
		/// INVALID must stay 0, since IsValid tests against it and a fresh state field defaults to
		/// it.
		/// </summary>
		public enum TMSMICRO_STATE
		{
			INVALID = 0,
			OFF = 1,
			ON = 2,
			REQUEST = 3,
			BROKEN = 4
		}

		
		public int Number {get{return m_number;}}
		public string BadgeNmbr {get{return m_BadgeNmbr;} set{m_BadgeNmbr = value;}}
		public TMSMICRO_STATE State {get{return m_state;} set {m_state = value;}}
		
		private string m_BadgeNmbr;											// Microphone name		 	
		private TMSMICRO_STATE m_state;										// Microphone state	
		public int StateUpdate {get{return m_stateUpdate;} set{m_stateUpdate = value;}}
		private int m_stateUpdate;											// Update counter			 	
		public string TalkingInThisMic {get{return m_talkingInThisMic;} set{m_talkingInThisMic = value;}}
		private string m_talkingInThisMic;									// ID of the talking microphone
		public short UnitStatus {get{return m_unitStatus;} set{m_unitStatus = value;}}
		private short m_unitStatus;											// Microphone status		 	
		// 1: Normal
		// 2: Engaged elsewhere
		// 4: Absent
		// 5: Battery is low																												
		public bool Chairman {get{return m_chairman;} set{m_chairman = value;}}
		private bool m_chairman;											// Chairman microphone	
		public string UnitId {get{return m_unitId;} set{m_unitId = value;}}
		private string m_unitId;											// Unique ID of the wireless mic
		public float RfStatus {get{return m_rfStatus;} set{m_rfStatus = value;}}
		/// <summary>
		/// RfStatus is in tens of dBm, so a value of -6 means -60 dBm.
		/// </summary>
		private float m_rfStatus;											// Signal strength (value in tens of dBm)
		public int BatteryStatus {get{return m_batteryStatus;} set{m_batteryStatus = value;}}
		private int m_batteryStatus;										// Battery charge (percentage)									
		public string SerialNumber {get{return m_serialNumber;} set{m_serialNumber = value;}}
		private string m_serialNumber;										// Unit serial number
		public string FirmwareVersion {get{return m_firmwareVersion;} set{m_firmwareVersion = value;}}
		private string m_firmwareVersion;
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="number"></param>
		public TmsMicro(int number)
		{
			// Init member values.
			m_number = number;
			m_BadgeNmbr = "";
			// Setting IsValid to false forces the state to INVALID, which is the starting state of
			// every microphone.
			IsValid = false;
			m_talkingInThisMic = null;
			m_unitStatus = 0;
			m_chairman = false;
			m_unitId = "";
			m_rfStatus = 0.0f;
			m_batteryStatus = 0;
			m_serialNumber = "";
			m_firmwareVersion = "";
			m_stateUpdate = 0;
		}
		/// <summary>
		/// Is microphone valid.
		/// </summary>
		public bool IsValid
		{
			get
			{
				return (TMSMICRO_STATE.INVALID != m_state);
			}
			set
			{
				// Setting true turns only INVALID into OFF; an ON, REQUEST or BROKEN state is
				// kept.
				if (value)
					m_state = (m_state == TMSMICRO_STATE.INVALID) ? TMSMICRO_STATE.OFF : m_state;
				else
					m_state = TMSMICRO_STATE.INVALID;
			}
		}
	}
}
