/*
 * Holds one monitored server's name, addresses and version plus its key usage counts, all unpacked
 * by GetKeyInfo from one flat byte buffer. The constructor allocates the fixed-size arrays that
 * GetKeyInfo then fills by index.
 */
using System;

namespace FlexPlugIn
{
	/// <summary>
	/// Summary description for NSPRO_KEY_MONITOR_INFO.
	/// </summary>
	public class NSPRO_KEY_MONITOR_INFO
	{
		public ushort developerId;
		public ushort hardLimit;
		public ushort inUse;
		public ushort numTimeOut;
		public ushort highestUse;

		public NSPRO_KEY_MONITOR_INFO()
		{
		}
	}

	public class NSPRO_MONITOR_INFO
	{
		public byte[] serverName;
		public byte[] serverIPAddress;
		public byte[] serverIPXAddress;
		public byte[] version;
		public ushort protocol;
		public NSPRO_KEY_MONITOR_INFO sproKeyMonitorInfo;
		public NSPRO_MONITOR_INFO()
		{
			serverName = new byte[64];
			serverIPAddress = new byte[32];
			serverIPXAddress = new byte[32];
			version = new byte[64];
			protocol = 0;
			sproKeyMonitorInfo = new NSPRO_KEY_MONITOR_INFO();
			sproKeyMonitorInfo.developerId = 0;
			sproKeyMonitorInfo.hardLimit = 0;
			sproKeyMonitorInfo.inUse = 0;
			sproKeyMonitorInfo.numTimeOut = 0;
			sproKeyMonitorInfo.highestUse = 0;
		}

		/// <summary>
		/// Layout: name at 0-63, IP address at 64-95, IPX address at 96-127, version at 128-191,
		/// then six 2-byte values from 192: protocol, developerId, hardLimit, inUse, numTimeOut,
		/// highestUse. The buffer needs at least 204 bytes or indexing throws.
		/// </summary>
		public void GetKeyInfo(byte[] bBuffer)
		{
			int i = 0;
			int j = 0;
			int x = 0;

			for(i = 0; i < 64; i++)
			{
				serverName[j++] = bBuffer[i];
			}

			x = i;
			j = 0;

			for(i = x; i < 32+x; i++)
			{
				serverIPAddress[j++] = bBuffer[i];
			}

			x = i;
			j = 0;

			for(i = x; i < 32+x; i++)
			{
				serverIPXAddress[j++] = bBuffer[i];
			}

			x = i;
			j = 0;

			for(i = x; i < 64+x; i++)
			{
				version[j++] = bBuffer[i];
			}

			// BitConverter uses the machine's byte order; protocol is read as a signed short and
			// cast back, keeping the same 16 bits.
			protocol = (ushort)System.BitConverter.ToInt16(bBuffer, i);
			sproKeyMonitorInfo.developerId = System.BitConverter.ToUInt16(bBuffer, i+2);
			sproKeyMonitorInfo.hardLimit = System.BitConverter.ToUInt16(bBuffer, i+4);
			sproKeyMonitorInfo.inUse = System.BitConverter.ToUInt16(bBuffer, i+6);
			sproKeyMonitorInfo.numTimeOut = System.BitConverter.ToUInt16(bBuffer, i+8);
			sproKeyMonitorInfo.highestUse = System.BitConverter.ToUInt16(bBuffer, i+10);
		}
	}
}
