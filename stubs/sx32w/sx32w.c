/*
 * Stand-in for the driver library of the hardware licence key (sx32w.dll), which can't be had
 * here. It stands for a machine with no key attached: the packet is formatted and initialized,
 * and every look-up of a unit, and every call that needs one, answers that no unit is found.
 * Nothing (no setting, file or call) makes it find a key.
 */
#include <string.h>

#define SP_SUCCESS 0
#define SP_INVALID_PACKET 2
#define SP_UNIT_NOT_FOUND 3
#define SP_PACKET_TOO_SMALL 15
#define SP_NO_SERVER_RUNNING 67

#define PACKET_SIZE 4112
static const char FORMATTED[] = "sx32w stand-in packet";

typedef unsigned short ushort;

static ushort formatted(const unsigned char *packet)
{
	return packet != NULL && memcmp(packet, FORMATTED, sizeof FORMATTED) == 0;
}

ushort RNBOsproFormatPacket(unsigned char *packet, unsigned int packetSize)
{
	if (packet == NULL)
		return SP_INVALID_PACKET;
	if (packetSize < PACKET_SIZE)
		return SP_PACKET_TOO_SMALL;
	memset(packet, 0, packetSize);
	memcpy(packet, FORMATTED, sizeof FORMATTED);
	return SP_SUCCESS;
}

ushort RNBOsproInitialize(unsigned char *packet)
{
	return formatted(packet) ? SP_SUCCESS : SP_INVALID_PACKET;
}

/* No unit is attached, so every call that finds or uses one fails the same way. */
#define NO_UNIT(packet) return formatted(packet) ? SP_UNIT_NOT_FOUND : SP_INVALID_PACKET

ushort RNBOsproFindFirstUnit(unsigned char *packet, ushort developerID) { NO_UNIT(packet); }
ushort RNBOsproFindNextUnit(unsigned char *packet) { NO_UNIT(packet); }
ushort RNBOsproRead(unsigned char *packet, ushort address, ushort *data) { NO_UNIT(packet); }
ushort RNBOsproExtendedRead(unsigned char *packet, ushort address, ushort *data, unsigned char *accessCode) { NO_UNIT(packet); }
ushort RNBOsproWrite(unsigned char *packet, ushort writePassword, ushort address, ushort data, unsigned char accessCode) { NO_UNIT(packet); }
ushort RNBOsproOverwrite(unsigned char *packet, ushort writePassword, ushort overwritePassword1, ushort overwritePassword2, ushort address, ushort data, unsigned char accessCode) { NO_UNIT(packet); }
ushort RNBOsproDecrement(unsigned char *packet, ushort writePassword, ushort address) { NO_UNIT(packet); }
ushort RNBOsproActivate(unsigned char *packet, ushort writePassword, ushort activatePassword1, ushort activatePassword2, ushort address) { NO_UNIT(packet); }
ushort RNBOsproQuery(unsigned char *packet, ushort address, unsigned char *queryData, unsigned char *response, unsigned int *response32, ushort length) { NO_UNIT(packet); }
ushort RNBOsproGetFullStatus(unsigned char *packet) { NO_UNIT(packet); }
ushort RNBOsproGetVersion(unsigned char *packet, unsigned char *majVer, unsigned char *minVer, unsigned char *rev, unsigned char *osDrvrType) { NO_UNIT(packet); }
ushort RNBOsproGetHardLimit(unsigned char *packet, ushort *hardLimit) { NO_UNIT(packet); }
ushort RNBOsproGetSubLicense(unsigned char *packet, ushort address) { NO_UNIT(packet); }
ushort RNBOsproReleaseLicense(unsigned char *packet, ushort address, ushort *numSubLic) { NO_UNIT(packet); }
ushort RNBOsproGetKeyInfo(unsigned char *packet, ushort devId, ushort keyIndex, unsigned char *nsproMonitorInfo) { NO_UNIT(packet); }

/* Network key servers: none runs, and the contact server setting changes nothing of that. */
ushort RNBOsproSetContactServer(unsigned char *packet, const char *serverName) { return formatted(packet) ? SP_SUCCESS : SP_INVALID_PACKET; }
ushort RNBOsproGetContactServer(unsigned char *packet, char *serverNameBuf, unsigned int serverNameBufSz) { NO_UNIT(packet); }
ushort RNBOsproSetProtocol(unsigned char *packet, int protocol) { return formatted(packet) ? SP_SUCCESS : SP_INVALID_PACKET; }
ushort RNBOsproSetHeartBeat(unsigned char *packet, int heartBeatValue) { return formatted(packet) ? SP_SUCCESS : SP_INVALID_PACKET; }
ushort RNBOsproEnumServer(int enumFlag, ushort developerId, unsigned char *nsproServerInfo, ushort *numServerInfo)
{
	if (numServerInfo != NULL)
		*numServerInfo = 0;
	return SP_NO_SERVER_RUNNING;
}
