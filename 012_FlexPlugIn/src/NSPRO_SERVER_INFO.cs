/*
 * Holds a server's 32-byte address and license count; GetServerInfo copies the address from offset
 * and reads the count from the next two bytes, needing offset+34 bytes.
 */
using System;

namespace FlexPlugIn
{
	/// <summary>
	/// Summary description for NSPRO_SERVER_INFO.
	/// </summary>
	public class NSPRO_SERVER_INFO
	{
		public byte[] serverAddress;
		public ushort numLicAvail;

		public NSPRO_SERVER_INFO()
		{
			serverAddress = new byte[32];
			numLicAvail = 0;
		}

		public void GetServerInfo(byte[] bBuffer, int offset)
		{
			int i = 0;

			for(int j = offset; j < 32+offset; j++)
			{
				serverAddress[i++] = bBuffer[j];
			}

			numLicAvail = System.BitConverter.ToUInt16(bBuffer, 32+offset);
		}
    }
}
