/*
 * Callbacks that receive an RS232 object's errors and its incoming data as text and hex.
 */
namespace rs232
{
	public interface IRS232
	{
		bool Error(RS232 rs232, string error, string info);
		bool DataIn(RS232 rs232, DataBuffer buffer, string data, string dataHex);
	}
}
