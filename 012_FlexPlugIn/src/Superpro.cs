/*
 * Declares the native entry points of sx32w.dll together with the status codes and limits used
 * with them, and owns one static packet array shared by every caller. DongleBase passes that same
 * array to each call in a fixed order: format, initialize, find the first unit, then read or
 * overwrite cells.
 */
using System.Runtime.InteropServices;

namespace FlexPlugIn
{
	/// <summary>
	/// Summary description for SuperPro.
	/// </summary>
	public class Superpro
	{
		/// <summary>
		/// Sized to match SPRO_APIPACKET_SIZE, the length passed when the packet is formatted, so
		/// the two must change together. Being static, every caller of the wrappers works on this
		/// one array.
		/// </summary>
		public static byte[] packet = new byte[4112];

		/// <summary>
		/// Status values returned by the wrappers; DongleBase treats only 0 as success and compares
		/// against the literal rather than these names. The codes are not contiguous, for example
		/// 14 and 22 through 28 have no names.
		/// </summary>
		private const int SP_SUCCESS = 0;
		private const int SP_INVALID_FUNCTION_CODE = 1;
		private const int SP_INVALID_PACKET = 2;
		private const int SP_UNIT_NOT_FOUND = 3;
		private const int SP_ACCESS_DENIED = 4;
		private const int SP_INVALID_MEMORY_ADDRESS = 5;
		private const int SP_INVALID_ACCESS_CODE = 6;
		private const int SP_PORT_IS_BUSY = 7;
		private const int SP_WRITE_NOT_READY = 8;
		private const int SP_NO_PORT_FOUND = 9;
		private const int SP_ALREADY_ZERO = 10;
		private const int SP_DRIVER_OPEN_ERROR = 11;
		private const int SP_DRIVER_NOT_INSTALLED = 12;
		private const int SP_IO_COMMUNICATIONS_ERROR = 13;
		private const int SP_PACKET_TOO_SMALL = 15;
		private const int SP_INVALID_PARAMETER = 16;
		private const int SP_MEM_ACCESS_ERROR = 17;
		private const int SP_VERSION_NOT_SUPPORTED = 18;
		private const int SP_OS_NOT_SUPPORTED = 19;
		private const int SP_QUERY_TOO_LONG = 20;
		private const int SP_INVALID_COMMAND = 21;
		private const int SP_MEM_ALIGNMENT_ERROR = 29;
		private const int SP_DRIVER_IS_BUSY = 30;
		private const int SP_PORT_ALLOCATION_FAILURE = 31;
		private const int SP_PORT_RELEASE_FAILURE = 32;
		private const int SP_ACQUIRE_PORT_TIMEOUT = 39;
		private const int SP_SIGNAL_NOT_SUPPORTED = 42;
		private const int SP_UNKNOWN_MACHINE = 44;
		private const int SP_SYS_API_ERROR = 45;
		private const int SP_UNIT_IS_BUSY = 46;
		private const int SP_INVALID_PORT_TYPE = 47;
		private const int SP_INVALID_MACH_TYPE = 48;
		private const int SP_INVALID_IRQ_MASK = 49;
		private const int SP_INVALID_CONT_METHOD = 50;
		private const int SP_INVALID_PORT_FLAGS = 51;
		private const int SP_INVALID_LOG_PORT_CFG = 52;
		private const int SP_INVALID_OS_TYPE = 53;
		private const int SP_INVALID_LOG_PORT_NUM = 54;
		private const int SP_INVALID_ROUTER_FLGS = 56;
		private const int SP_INIT_NOT_CALLED = 57;
		private const int SP_DRVR_TYPE_NOT_SUPPORTED = 58;
		private const int SP_FAIL_ON_DRIVER_COMM = 59;
		private const int SP_SERVER_PROBABLY_NOT_UP = 60;
		private const int SP_UNKNOWN_HOST = 61;
		private const int SP_SENDTO_FAILED = 62;
		private const int SP_SOCKET_CREATION_FAILED = 63;
		private const int SP_NORESOURCES = 64;
		private const int SP_BROADCAST_NOT_SUPPORTED = 65;
		private const int SP_BAD_SERVER_MESSAGE = 66;
		private const int SP_NO_SERVER_RUNNING = 67;
		private const int SP_NO_NETWORK = 68;
		private const int SP_NO_SERVER_RESPONSE = 69;
		private const int SP_NO_LICENSE_AVAILABLE = 70;
		private const int SP_INVALID_LICENSE = 71;
		private const int SP_INVALID_OPERATION = 72;
		private const int SP_BUFFER_TOO_SMALL = 73;
		private const int SP_INTERNAL_ERROR = 74;
		private const int SP_PACKET_ALREADY_INITIALIZED = 75;
		private const int SP_PROTOCOL_NOT_INSTALLED = 76;

		private const int RB_WINNT_SYS_DRVR = 5;
		private const int RB_WIN95_SYS_DRVR = 7;
		private const int RB_NW_LOCAL_DRVR = 8;
		
		/// <summary>
		/// MAX_NAME_LEN and MAX_ADDR_LEN equal the 64- and 32-byte arrays allocated in
		/// NSPRO_MONITOR_INFO and NSPRO_SERVER_INFO, which use literals, so a change here must be
		/// mirrored there.
		/// </summary>
		private const int MAX_NUM_DEV = 10;
		public const int MAX_NAME_LEN = 64;
		public const int MAX_ADDR_LEN = 32;

		/// <summary>
		/// MAX_HEARTBEAT is 2,592,000, the seconds in 30 days; MIN_HEARTBEAT is 60 and
		/// INFINITE_HEARTBEAT is -1, all within the int that RNBOsproSetHeartBeat takes.
		/// </summary>
		private const int MAX_HEARTBEAT = (30*24*60*60);
		private const int MIN_HEARTBEAT = (60);
		private const int INFINITE_HEARTBEAT = -1;

		private const int SPRO_MAX_QUERY_SIZE = 56;

		private const string RNBO_STANDALONE = "RNBO_STANDALONE";
		private const string RNBO_SPN_LOCAL = "RNBO_SPN_LOCAL";
		private const string RNBO_SPN_DRIVER = "RNBO_SPN_DRIVER";
		private const string RNBO_SPN_BROADCAST = "RNBO_SPN_BROADCAST";
		private const string RNBO_SPN_ALL_MODES = "RNBO_SPN_ALL_MODES";
		private const string RNBO_SPN_SERVER_MODES = "RNBO_SPN_SERVER_MODES";

		/// <summary>
		/// Passed as packetSize to RNBOsproFormatPacket by DongleBase.initializeAPIPacket.
		/// </summary>
		public const uint SPRO_APIPACKET_SIZE = 4112; 

		/// <summary>
		/// Each wrapper returns a ushort status; a byte[] argument is passed as a pointer to the
		/// managed array's memory, so what the native side writes there stays in the array.
		/// </summary>
		[DllImport("sx32w.dll")] public static extern ushort RNBOsproFormatPacket(byte[] packet, uint packetSize);
		[DllImport("sx32w.dll")] public static extern ushort RNBOsproInitialize(byte[] packet);
		/// <summary>
		/// developerID is the ushort that DongleBase.findFirstKey parses from a hex string.
		/// </summary>
		[DllImport("sx32w.dll")] public static extern ushort RNBOsproFindFirstUnit(byte[] packet, ushort developerID);
		[DllImport("sx32w.dll")] public static extern ushort RNBOsproFindNextUnit(byte[] packet);
		/// <summary>
		/// data comes back through the ref; DongleBase converts it only after a 0 status.
		/// </summary>
		[DllImport("sx32w.dll")] public static extern ushort RNBOsproRead(byte[] packet, ushort address, ref ushort data);
		/// <summary>
		/// Like RNBOsproRead, but also returns a byte access code through its own ref parameter.
		/// </summary>
		[DllImport("sx32w.dll")] public static extern ushort RNBOsproExtendedRead( byte[] packet, ushort address, ref ushort data, ref byte accessCode);
        [DllImport("sx32w.dll")] public static extern ushort RNBOsproWrite(byte[] packet, ushort writePassword, ushort address, ushort data, byte accessCode);
		/// <summary>
		/// DongleBase.writeKeyValueAtAddress calls this with access code 0 and checks only for
		/// status 0.
		/// </summary>
		[DllImport("sx32w.dll")] public static extern ushort RNBOsproOverwrite(byte[] packet, ushort writePassword, ushort overwritePassword1, ushort overwritePassword2, ushort address, ushort data, byte accessCode);
		[DllImport("sx32w.dll")] public static extern ushort RNBOsproDecrement(byte[] packet, ushort writePassword, ushort address);
		[DllImport("sx32w.dll")] public static extern ushort RNBOsproActivate( byte[] packet, ushort writePassword, ushort activatePassword1, ushort activatePassword2, ushort address);
		/// <summary>
		/// queryData and response are caller-allocated arrays with length passed separately as a
		/// ushort; response32 comes back through the ref.
		/// </summary>
		[DllImport("sx32w.dll")] public static extern ushort RNBOsproQuery(byte[] packet, ushort address, byte[] queryData, byte[] response, ref uint response32, ushort length);

		[DllImport("sx32w.dll")] public static extern ushort RNBOsproGetFullStatus(byte[] packet);
		[DllImport("sx32w.dll")] public static extern ushort RNBOsproGetVersion(byte[] packet, ref byte majVer, ref byte minVer, ref byte rev, ref byte osDrvrType);
		[DllImport("sx32w.dll")] public static extern ushort RNBOsproGetHardLimit(byte[] packet, out ushort hardLimit);
		[DllImport("sx32w.dll")] public static extern ushort RNBOsproGetSubLicense(byte[] packet, ushort address);
		[DllImport("sx32w.dll")] public static extern ushort RNBOsproReleaseLicense(byte[] packet, ushort address, ref ushort numSubLic);
		/// <summary>
		/// The server name is marshalled as a null-terminated ANSI string.
		/// </summary>
		[DllImport("sx32w.dll")] public static extern ushort RNBOsproSetContactServer(byte[] packet, [MarshalAs(UnmanagedType.LPStr)] string serverName);
		/// <summary>
		/// The caller supplies the buffer and states its size in serverNameBufSz.
		/// </summary>
		[DllImport("sx32w.dll")] public static extern ushort RNBOsproGetContactServer(byte[] packet, byte[] serverNameBuf, uint serverNameBufSz);
		/// <summary>
		/// Takes no packet: it fills a caller-supplied byte buffer and returns a count through
		/// numServerInfo.
		/// </summary>
		[DllImport("sx32w.dll")] public static extern ushort RNBOsproEnumServer(int enumFlag, ushort developerId, byte[] nsproServerInfo, ref ushort numServerInfo);
		/// <summary>
		/// NSPRO_MONITOR_INFO.GetKeyInfo reads 204 bytes from the start of a buffer, so a buffer
		/// meant for it needs at least that size.
		/// </summary>
		[DllImport("sx32w.dll")] public static extern ushort RNBOsproGetKeyInfo(byte[] packet, ushort devId, ushort keyIndex, byte[] nsproMonitorInfo);
		[DllImport("sx32w.dll")] public static extern ushort RNBOsproSetProtocol(byte[] packet, int protocol);
		[DllImport("sx32w.dll")] public static extern ushort RNBOsproSetHeartBeat(byte[] packet ,int heartBeatValue);
		
	}
}
