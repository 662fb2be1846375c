/*
 * Runs the TCCP protocol over a serial port. Open builds the RS232 object with this class as its
 * callback, sets the send and receive protocols, starts the port and then the base protocol.
 * Outgoing packets reach the port through the OnSendData handler, and incoming text returns
 * through DataIn into ReceiveData. Close stops the protocol and then the port.
 */
using System;

using rs232;

namespace tccp
{
public class TCCP_RS232 : TCCP, IRS232
    {
    private	RS232	m_rs232;
    public	RS232	RS232	{ get { return m_rs232;	} }

	// Construction

	public				TCCP_RS232(ITCCP iTCCP, TCCPIdentification identification) : base(iTCCP, identification)
		{
		m_rs232		= null;

		OnSendData	+= new EventHandlerSendData(TCCP_RS232_OnSendData);
		}

	/// <summary>
	/// Reports through OnError and returns false when sending fails, including when m_rs232 is null
	/// because Open has not run or Close has cleared it.
	/// </summary>
	private bool	TCCP_RS232_OnSendData(object sender, EventArgs e)
		{
		OnSendDataEventArgs		args	= e as OnSendDataEventArgs;
		

		try
			{
			return m_rs232.Send(args.Data, false);
			}
		catch (Exception exc)
			{
			m_iTCCP.OnError(this, new Guid("902DDFB7-C1A5-488F-83CF-1B509769D89D"), "Sending data", exc);
			}

		return false;
		}

	public	bool	Open(string port, int baudRate, string parity, int dataBits, string stopBits, string handshake, RS232_PROTOCOL_TYPE typeTX, RS232_PROTOCOL_TYPE typeRX)
		{
		try
			{
			m_rs232	= new RS232(this);

			m_rs232.SetLogging("rs232.log", false, false);

			// Only the framed protocol types get the "1,4" argument (SOH and EOT around each packet,
			// which leaves TCCP's own STX and ETX inside intact); every other type gets null.
			m_rs232.SetProtocol(typeTX, ((typeTX == RS232_PROTOCOL_TYPE.DALVATOR) || (typeTX == RS232_PROTOCOL_TYPE.DALVATOR_POS_CRC)) ? "1,4" : null, true);
			m_rs232.SetProtocol(typeRX, ((typeRX == RS232_PROTOCOL_TYPE.DALVATOR) || (typeRX == RS232_PROTOCOL_TYPE.DALVATOR_POS_CRC)) ? "1,4" : null, false);

			m_rs232.Start(port, baudRate, parity, dataBits, stopBits, handshake, 1000, 1000, 100, 1024);

			Start();

			// The result is whether the port reports itself open; any exception is reported and
			// gives false.
			return m_rs232.IsOpen;
			}
		catch (Exception exc)
			{
			m_iTCCP.OnError(this, new Guid("100978BA-AB77-454D-A796-4DF5E2039373"), "Opening", exc);
			}

		return false;
		}

	/// <summary>
	/// Returns true even when no port was ever opened.
	/// </summary>
	public	bool	Close()
		{
		try
			{
			// The base Stop runs first, so the protocol halts and its disconnect packet leaves
			// before the port closes.
			Stop(true);

			if (null != m_rs232)
				{
				m_rs232.Stop();

				m_rs232.SetLogging(null, false, false);
				m_rs232	= null;
				}

			return true;
			}
		catch (Exception exc)
			{
			m_iTCCP.OnError(this, new Guid("60C50531-FC1E-4157-B75D-773832DE6885"), "Closing", exc);
			}

		return false;
		}

	// IRS232

	public	bool	Error(RS232 rs232, string error, string info)
		{
		// Forwards a port error with its info in brackets; the port gets true even if forwarding
		// throws.
		try
			{
			m_iTCCP.OnError(this, new Guid("EE6F2778-E7F8-4C1A-BA4F-251EB12516D7"), error + " [" + info + "]");
			}
		catch
			{
			}

		return true;
		}

	public	bool	DataIn(RS232 rs232, DataBuffer buffer, string data, string dataHex)
		{
		try
			{
			// Passes the received text to the base protocol; a failure is reported and the port
			// still gets true.
			ReceiveData(data);
			}
		catch (Exception exc)
			{
			m_iTCCP.OnError(this, new Guid("C0E2A459-6A71-4609-AB73-35CD20DCECBA"), "Processing incoming data", exc);
			}

		return true;
		}
    }
}
