/*
 * Bridges an FTP engine to the Flex plugin host. The engine is the Ftp object that a subclass
 * stores in m_ftp. FTP callbacks arrive through the IFtpEvent methods and leave as named host
 * events or as data pushed to the registered sink clients. Data that other plugins hand to
 * DataSink is turned into a string and passed to the virtual Send. One FlexArgList with all seven
 * arguments is built in the constructor and reused by every event, and each callback overwrites
 * only the values it knows. An event therefore also carries whatever values other callbacks last
 * wrote.
 */
using FlexInterop;
using ftp;
using System;
using System.Text;
using System.Windows.Forms;

namespace FlexPlugIn
{
	public class FlexPlugInFtp : FlexPlugInBase, IFtpEvent
	{
		/// <summary>
		/// FtpCtrlStateChange raises connected, loggedin and disconnected, FtpEvent raises the
		/// rest, and the client's List raises datain as well.
		/// </summary>
		public const string EVENT_CONNECTED		= "connected";
		public const string EVENT_LOGGEDIN		= "loggedin";
		public const string EVENT_DISCONNECTED	= "disconnected";
		public const string EVENT_DATAIN		= "datain";
		public const string EVENT_DATAOUT		= "dataout";
		public const string EVENT_ERROR			= "error";
		public const string EVENT_INFO			= "info";

		public const string ARG_DATAIN			= "DataIn";
		public const string ARG_DATAOUT			= "DataOut";
		public const string ARG_INFO			= "Info";
		public const string ARG_ERROR			= "Error";
		public const string ARG_IP				= "IP";
		public const string ARG_PORT			= "Port";
		public const string ARG_CONNECTIONID	= "ConnectionID";


		/// <summary>
		/// The subclass constructors assign this field, not this class. Until they do it is null,
		/// and SetEncoding has nothing to apply an encoding to.
		/// </summary>
		protected Ftp			m_ftp;				// FTP class
		protected FlexArgList	m_eventArgs;		// FlexArgs - For event call
		protected FlexArg		m_eventArgDataIn;	// FlexArg FlexPlugInFtp.ARG_DATAIN
		protected FlexArg		m_eventArgDataOut;	// FlexArg FlexPlugInFtp.ARG_DATAOUT
		protected FlexArg		m_eventArgInfo;		// FlexArg FlexPlugInFtp.ARG_INFO
		protected FlexArg		m_eventArgError;	// FlexArg FlexPlugInFtp.ARG_ERROR
		protected FlexArg       m_eventArgIP;		// FlexArg FlexPlugInFtp.ARG_IP
		protected FlexArg       m_eventArgPort;		// FlexArg FlexPlugInFtp.ARG_Port
		protected FlexArg       m_eventArgConnectionID;	// Flexarg FlexPlugInFtp.ARG_CONNECTIONID


		public FlexPlugInFtp(IFlexPlugIn iFlexPlugIn, Control parentControl) : base(iFlexPlugIn, parentControl)
		{
			// Each Add returns the FlexArg that the fields below keep, so later callbacks set
			// .Value on these objects instead of rebuilding the list. Every value starts as an
			// empty string.
			m_eventArgs				= new FlexInterop.FlexArgList();
			m_eventArgDataIn		= m_eventArgs.Add(ARG_DATAIN,			""); // ARG_DATAIN
			m_eventArgDataOut		= m_eventArgs.Add(ARG_DATAOUT,			""); // ARG_DATAOUT
			m_eventArgInfo			= m_eventArgs.Add(ARG_INFO,				""); // ARG_INFO
			m_eventArgError			= m_eventArgs.Add(ARG_ERROR,			""); // ARG_ERROR
			m_eventArgIP            = m_eventArgs.Add(ARG_IP,				""); // ARG_IP
			m_eventArgPort          = m_eventArgs.Add(ARG_PORT,				""); // ARG_PORT
			m_eventArgConnectionID	= m_eventArgs.Add(ARG_CONNECTIONID,     ""); // ARG_CONNECTIONID
		}


		/* FTP class encoding */
		public bool SetEncoding(Encoding encoding)
		{
			try
			{
				if(encoding == null)
				{
					m_iFlexPlugIn.FlexPlugInError(this, "Application error", "Wrong encoding");
					return false;
				}

				// While m_ftp is still null, the encoding is not kept anywhere and true is still
				// returned. This call therefore has to come after a subclass constructor has run.
				if(m_ftp != null)
				{
					m_ftp.Encoding = encoding;
				}

				return true;
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error", e.ToString());
			}
			
			return false;
		}


		/*******************/
		/* Data conversion */
		/*******************/
		public string Format2String(byte[] data, uint offset, uint count)
		{
			// The result stays null when nothing is copied, for example when count is 0.
			string str = null;

			// count is a length: with offset 2 and count 3, bytes 2, 3 and 4 are copied.
			for(uint i = offset; i < offset + count; i++)
			{
				// Each byte becomes the char with the same code, so 0x41 gives 'A' and bytes above
				// 0x7F map to U+0080..U+00FF, with no Encoding applied. An index past the end of
				// the array throws IndexOutOfRangeException.
				str = str + (char) data[i];
			}

			return str;
		}


		/*********/
		/* Write */
		/*********/
		public virtual FTP_ERR Send(string send)
		{
			// The base version sends nothing and reports WRONG_FORMAT; the client and server
			// subclasses override it.
			return FTP_ERR.WRONG_FORMAT;
		}


		/********************/
		/* DataSink support */
		/********************/
		public override bool DataSink(FlexPlugInBase flexPlugIn, object[] data)
		{
			try
			{
				if(data == null || data.Length == 0)
				{
					return false;
				}

				// Check data type
				if(1 == data.Length || "string" == (string) data[1])
				{
					// A one-element array is taken as a plain string. Otherwise data[1] is the
					// type tag, and a tag that is not a string makes the cast throw into the catch
					// below.
					if(!(data[0] is string))
					{
						return false;
					}

					Send((string) data[0]); // data[0] is string
				}
				else if("communication.string" == (string) data[1])
				{
					// Only received ("rx") text is forwarded, and "tx" or any other direction is
					// dropped. If data[2] is missing, the access throws into the catch.
					if("rx" == (string) data[2])
					{
						Send((string) data[0]); // data[0] is string
					}
				}
				else if ("byte[]" == (string) data[1])
				{
					// The byte[] layout (DataSinkClient) has 4 elements: the buffer, the tag, the
					// start and the count.
					if(data.Length < 4 || !(data[0] is byte[]) || !(data[2] is uint) || !(data[3] is uint))
					{
						return false;
					}

					// data[2] and data[3] are passed to Format2String as start and count.
					Send(Format2String((byte[]) data[0], (uint) data[2], (uint) data[3]));
				}
			}
			catch(Exception e)
			{
				// Exceptions are only reported here. Afterwards the method still falls through to
				// return true, as it does for an unknown type tag.
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error", e.ToString());
			}

			// The data is supported
			return true;
		}


		/*********/
		/* Event */
		/*********/
		public virtual void FtpEvent(Ftp ftp, FtpConnection connection, FTP_EVENT_TYPE type, string info, bool b_concat)
		{
			try
			{
				// Get the relevante Args
				if(connection != null)
				{
					// The shared args take the values of the connection that raised the event.
					// Without a connection, placeholders are written so that values from an
					// earlier connection are not passed on.
					m_eventArgIP.Value				= connection.IPRemote;
					m_eventArgPort.Value			= connection.PortRemote.ToString();
					m_eventArgConnectionID.Value	= connection.ConnectionID;
				}
				else
				{
					m_eventArgIP.Value				= "0.0.0.0";
					m_eventArgPort.Value			= "0";
					m_eventArgConnectionID.Value	= "0.0.0.0:0";
				}

				object[] dataout;

				// FTP data
				switch(type)
				{
					case FTP_EVENT_TYPE.DATA_IN: // See FTP_EVENT_TYPE
						foreach (DataSinkClient data in m_sinkClientList)
						{
							dataout = data.CreateDataSinkList(info, "rx", m_eventArgIP.Value + "," + ftp.PortCtrlRemote.ToString());
							data.FlexPlugInBase.DataSink(this, dataout);
						}

						// The sinks are fed before the host event fires. DataIn keeps this text
						// until the next DATA_IN overwrites it.
						m_eventArgDataIn.Value = info;
						m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_DATAIN, m_eventArgs, "Received some data.");
						break;
					case FTP_EVENT_TYPE.DATA_OUT: // See Ftp.FTP_EVENT_TYPE
						foreach (DataSinkClient data in m_sinkClientList)
						{
							// Outgoing text uses the longer CreateDataSinkList form, with the
							// "communication.string" tag, a start and count of 0 and direction
							// "tx".
							dataout = data.CreateDataSinkList("communication.string", info, 0u, 0u, "tx", m_eventArgIP.Value + "," + ftp.PortCtrlRemote.ToString());
							data.FlexPlugInBase.DataSink(this, dataout);
						}

						m_eventArgDataOut.Value = info;
						m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_DATAOUT, m_eventArgs, "Sent some data.");
						break;

						// FTP info
					case FTP_EVENT_TYPE.INFO: // See Ftp.FTP_EVENT_TYPE
						// For INFO and ERROR, the info text is stored in its argument and also
						// used as the event message. Event types not listed in this switch raise
						// nothing.
						m_eventArgInfo.Value = info;
						m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_INFO, m_eventArgs, info);
						break;

						// FTP error
					case FTP_EVENT_TYPE.ERROR: // See Ftp.FTP_EVENT_TYPE
						m_eventArgError.Value = info;
						m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_ERROR, m_eventArgs, info);
						break;
				}
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInFtp.FtpEvent", e.ToString());
			}
		}


		/*********/
		/* State */
		/*********/
		public virtual void FtpCtrlStateChange(Ftp ftp, FtpConnection connection)
		{
			// Get the relevante Args
			if(connection != null)
			{
				m_eventArgIP.Value				= connection.IPRemote;
				m_eventArgPort.Value			= connection.PortRemote.ToString();
				m_eventArgConnectionID.Value	= connection.ConnectionID;

				// Only OPEN, LOGGEDIN and CLOSE raise events; any other control state just
				// refreshes the connection args.
				switch(connection.StateCtrl)
				{
					case FTP_STATE_CTRL.OPEN: // See FTP_STATE_CTRL
						m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_CONNECTED, m_eventArgs, "Connected");
						break;
					case FTP_STATE_CTRL.LOGGEDIN: // See FTP_STATE_CTRL
						m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_LOGGEDIN, m_eventArgs, "Logged in");
						break;
					case FTP_STATE_CTRL.CLOSE: // See FTP_STATE_CTRL
						m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_DISCONNECTED, m_eventArgs, "Disconnected");
						break;
				}
			}
			else
			{
				// A null connection is reported as a disconnect, with placeholder address values.
				m_eventArgIP.Value				= "0.0.0.0";
				m_eventArgPort.Value			= "0";
				m_eventArgConnectionID.Value	= "0.0.0.0:0";

				m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_DISCONNECTED, m_eventArgs, "Disconnected");
			}
		}


		/*************/
		/* Data event*/
		/*************/
		public virtual void FtpDataStateChange(Ftp ftp, FtpConnection connection)
		{
			// Nothing
		}


		/***********/
		/* Tx / Rx */
		/***********/
		public bool FtpReceivedDataHook(Ftp ftp, FtpConnection connection, byte[] data, int size)
		{
			// Nothing
			return false;
		}
	}
}
