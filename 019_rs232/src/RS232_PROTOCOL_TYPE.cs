/*
 * Protocol types: NONE is zero, and the rest follow from one in order.
 */
namespace rs232
{
	public enum RS232_PROTOCOL_TYPE
	{
		NONE = 0,
		DALVATOR,
		DALVATOR_POS_CRC,
		TERMINATOR,
		ECHO
	}
}
