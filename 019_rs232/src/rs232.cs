using System;
using System.IO;
using System.IO.Ports;
using System.Threading;

// RS232: brief description
// - RS232 is derived from the SerialPort class. Its purpose it to add some
//   additional features to the serial port communication.
// - RS232 adds the following features:
//   1) Data interpreting (Input and Output).
//      RS232 interprets input data and assigns them to buffers. These
//      buffers are then send to an external interface that can interpret the
//      data (protocol dependent).
//      RS232 takes care of specific communication aspecta such as 'hand
//      shaking' (ACK/NACK and echo).
//   2) Logging (Input and Output).
//      Logging of incoming and outgoing data (hex code or ASCII) can be
//      done
namespace rs232
{
	// -------------------------------------------------------------------------
	public class RS232 : SerialPort
	{
        //---------------------------- Constants ------------------------------------
        private const int       SZ_RX_BUFFER = 4096;     // Size of rx
        /// <summary>
        /// The same value serves as the default buffer count and as the read and write timeout in
        /// milliseconds whenever Start is given zero for either of them.
        /// </summary>
        private const int       CNT_BUFFER   = 100;      // default size of buffer list and read/write timeout
        
        //---------------------------- Variables ------------------------------------
        private IRS232          m_iRS232 = null;         // Callback interface
        /// <summary>
        /// Filled by Read in OnReceived. Its length equals the bufferSize passed to Start, so one
        /// read never returns more than one internal buffer can hold.
        /// </summary>
        private byte[]          m_rs232BufRX = null;     // Buffer used in serial port receive event
        /// <summary>
        /// Start creates it. Both the receive path and the process thread lock on it, so it must
        /// exist before either of them runs.
        /// </summary>
        private DataBufferList	m_bufferList = null;     // List of data buffers
        private RS232Protocol   m_protocolTX = null;     // Tx protocol
        private RS232Protocol   m_protocolRX = null;     // Rx protocol
        /// <summary>
        /// Set on the receive thread when an ACK or the expected echo arrives. Send clears it
        /// before each handshake and reads it after the wait ends.
        /// </summary>
        private bool            m_b_ack = false;         // ACK flag (for protocol handling)

        private Thread          m_threadProcess = null;  // Process data in separate thread
        private Thread          m_threadReceive = null;  // Receive data where DataReceived is not raised (Mono)
        private ManualResetEvent m_processEvent = null;  // Triggers the process thread
        /// <summary>
        /// Once set, the process thread leaves its loop and errors raised during shutdown go
        /// unreported.
        /// </summary>
        private bool            m_b_isClosing = false;   // Is the component closing. Used for exception handling
		private Object[]        m_sinkList = null;       // sink list SerialDataIn/Error
		private byte[]          m_sendByte;              // Send single byte
        //......................... Logging Variables..................................
		private bool            m_b_hexLogging = true;   // Use hexadecimal values during logging
		private bool            m_b_info = false;        // Use logging info
		private StreamWriter    m_swLog = null;          // Stream writer
		/// <summary>
		/// Holds the DataBuffer returned by the last write in NONE or ECHO mode.
		/// </summary>
		private DataBuffer      m_writeBuffer;           // Template for writebuffer size

        //-------------------------------------------------------------------------
        // - RS232Protocol of transmit data.
        public RS232Protocol RS232ProtocolTX
        {
            get { return m_protocolTX; }
        }

        //-------------------------------------------------------------------------
        // - RS232Protocol of receive data.
        public RS232Protocol RS232ProtocolRX
        {
            get { return m_protocolRX; }
        }

		// -------------------------------------------------------------------------
		// Create the 'regular' incoming data string.
		private string CreateDataIn(DataBuffer readBuffer, bool b_hex)
		{
			uint index = 0;
			uint size  = readBuffer.Index;

			// Decode moves index past the framing and shrinks size to the payload. If decoding
			// fails, the error is reported and the raw buffer from index 0 is formatted anyway.
			if (Decode(readBuffer.Buffer, ref index, ref size) == null)
			{
				m_iRS232.Error(this, "Error while decoding formatted data in RS232.DataIn.", null);
			}

            return DataBuffer.Format2String(readBuffer.Buffer, index, size, b_hex);
		} 

		// -------------------------------------------------------------------------
		// Constructor of the R232 component.
		//
		// Input:
		// - iRS232. Reference to the iRS232 interface (Callback functions).
		public RS232(IRS232 iRS232)
		{
			m_iRS232          = iRS232;
            m_processEvent    = new ManualResetEvent(false);
            m_sinkList        = new Object[6];               //max 6 sink modules
            m_protocolRX      = new RS232Protocol();
            m_protocolTX      = new RS232Protocol();
            m_protocolRX.IsFree = true;
            m_protocolTX.IsFree = true;
            m_sendByte        = new byte[1];
			m_swLog			  = null;
			ErrorReceived    += new SerialErrorReceivedEventHandler(OnError);
			DataReceived     += new SerialDataReceivedEventHandler(OnReceived);
		}

		// -------------------------------------------------------------------------
		// Calculate the checksum over a string.
		// input
		// - [in] data. The data string.
		// - [in] b_allowNegativeChar. Chars above 127 (signed) are 'negative'. Should they
		//        be included in the crc or not (filtered)
		//
		// Return
		// - short unsigned integer of checksum, filtered (only ASCII chars included)
		private ushort crc16(String data, bool b_allowNegativeChar)
		{
			// The sum is a plain byte sum that wraps at 16 bits, not a polynomial CRC. For "AB",
			// 0x41 + 0x42 = 0x0083.
			ushort  ret = 0;
			try
			{
				for (int i = 0; i < data.Length; i++)
				{
					// Characters of 128 or more are skipped unless b_allowNegativeChar is set.
					// This keeps the sum in line with receivers that use the positive-only
					// variant.
					if((char)data[i] < 128 || b_allowNegativeChar)
					{
						ret += (ushort)data[i];
					}
				}
				return ret;
			}
			catch (Exception e)
			{
				m_iRS232.Error(this, "Exception error", e.ToString());
			}
			return 0;
		}

		//--------------------------------------------------------------------------
		// Calculate the check sum over part of a buffer.
		// 
		// input
		// - data. The buffer from which some data should be checksumed.
		// - start. Start index of data to included in the checksum.
		// - lentgh. Number of bytes to included from start position.
		// - b_allowNegativeChar. Chars above 127 (signed) are 'negative'. Should they
		//        be included in the crc or not (filtered)
		//
		// return 
        // - check sum, short unsigned integer
		private ushort crc16(byte[]  data, uint start, uint length, bool b_allowNegativeChar)
		{
			// Same wrapping 16-bit sum as the string overload. An index past the end of the array
			// throws, the error is reported, and 0 is returned.
			ushort  ret = 0;
			try
			{
				for (uint i = start; i < start + length; i++)
				{
					if(data[i] < 128 || b_allowNegativeChar)
					{
						ret += (ushort)data[i];
					}
				}
				return ret;
			}
			catch (Exception e)
			{
				m_iRS232.Error(this, "Exception error", e.ToString());
			}

			return 0;
		}

		// -------------------------------------------------------------------------
		// Encodes the sendstring with protocol dependent data. The protocol was
		// previously set in 'SetProtocol'.
        //
        // Input
        // - The string that has to be send over the serial port.
        //
        // Returns
        // - An encoded string (protocol dependent), which can be sent over the
		//   serial port.
		private String Encode(String data)
		{
			try
			{
				// The send protocol gives both the framing and its bytes.
				switch (m_protocolTX.Type)
				{
					//no special encoding
					case RS232_PROTOCOL_TYPE.NONE:
					case RS232_PROTOCOL_TYPE.ECHO:
						return data;

					// Add terminater (ETX) at end of data
					case RS232_PROTOCOL_TYPE.TERMINATOR:
						//add terminating sequence
						return data + (char)m_protocolTX.ETX;

					// add 'section markers' (STX, ETX), create crc sum, add crc and 
                    // add section markers to data
					case RS232_PROTOCOL_TYPE.DALVATOR:
						{
							// call crc16 with 'negative' ASCII chars
							ushort crc	= crc16(data, true);
							// Frame layout is STX + data + four uppercase hex digits of the sum +
							// ETX. For "AB" with the defaults this gives %AB0083\r.
							return (char)m_protocolTX.STX + data + crc.ToString("X04") + (char)m_protocolTX.ETX;
						}

                    // add 'section markers' (STX, ETX), create crc sum, add crc and 
                    // add section markers to data. In this case only the positive
                    // ASCII chars are donsidered for the crc
					case RS232_PROTOCOL_TYPE.DALVATOR_POS_CRC:
						{
							// call crc16 without'negative' ASCII chars
							ushort crc = crc16(data, false);
							return (char)m_protocolTX.STX + data + crc.ToString("X04") + (char)m_protocolTX.ETX;
						}

					default:
						return data;


				}
				
				
			}
			catch (Exception e)
			{
				m_iRS232.Error(this, "Exception error", e.ToString());
			}
			return null;
		}

		//--------------------------------------------------------------------------
		// Decode the buffer with protocol dependent data. 
		//
		// input
		// - data. The buffer to decoded
		// - start. return the buffer start index for the decoded data.
		// - length. return the buffer length for the decoded data.
		//
		// Returns
		// - The data. If the data was not decoded properly, the return value is 
		//   null. In that case the values for index and size are invalid.
		private byte[] Decode(byte[] data, ref uint start, ref uint length)
		{
			try
			{
				// start and length are passed by reference. On success they are narrowed to the
				// payload and the same array is returned, not a copy.
				switch (m_protocolRX.Type)
				{
					// no decoding used (just data).
					case RS232_PROTOCOL_TYPE.NONE:
					case RS232_PROTOCOL_TYPE.ECHO:
						return data;

					// remove ETX at end of data
					case RS232_PROTOCOL_TYPE.TERMINATOR:
						// Drops the trailing ETX that ProcessData kept at the end of each
						// terminated message.
						length--;                                 // remove terminater
						return data;

					// remove STX, ETX and crc sum and check consistence
					case RS232_PROTOCOL_TYPE.DALVATOR:            // crc calculated on all ASCII chars
					case RS232_PROTOCOL_TYPE.DALVATOR_POS_CRC:    // crc calculated on only positive chars
						{
							// camera message (size >= 6)
							if (length < 6)
							{
								// Six bytes is the framing overhead (STX, four checksum digits,
								// ETX), so an empty payload is the shortest valid frame.
								return null;
							}

							// find STX byte
							while (m_protocolRX.STX != data[start] && length > 0)
							{
								start++;
								length--;
							}

							// check if buffer holds right STX and ETX byte 
							if (m_protocolRX.STX != data[start] || m_protocolRX.ETX != data[start + length-1])
							{
								return null;
							}

							// get CRC sum in raw buffer
							String crc = ((char)data[start + length - 5]).ToString() + ((char)data[start+length-4]).ToString() + ((char)data[start+length-3]).ToString() + ((char)data[start+length-2]).ToString();
							
							// calculate CRC sum of part of (formatted) buffer
							int crcs = (int)crc16(data, start+1, length-6, RS232_PROTOCOL_TYPE.DALVATOR == m_protocolRX.Type); // Dalvator crc includes negative chars
							// A non-hex checksum field makes Parse throw, which is caught and
							// reported as a decode failure.
							int crcr = int.Parse(crc, System.Globalization.NumberStyles.HexNumber);

							// check CRC sum to extracted CRC sum
							if (crcr != crcs)
							{
								return null;
							}

							// extract (formatted) message
							start++;
							// Payload length is the frame length minus 6. For %AB0083\r: 8 − 6 =
							// 2.
							length -= 6;
							return data;
						}

					default:
						return null;


				}
			}
			catch (Exception e)
			{
				//error 
				m_iRS232.Error(this, "Exception error", e.ToString());
			}
			return null;
		}

		//--------------------------------------------------------------------------
		// Set the protocol and process the protocol parameters.
		//
        // Input
		// - type. The requested protocol.
		// - format. Parameters of protocol setting.
		// - b_send. Set the send protocol (true) or the receive protocol (false)
		public void SetProtocol(RS232_PROTOCOL_TYPE type, String format, bool b_send)
		{
			// The chosen protocol object is changed in place, so a Send or receive already running
			// sees the new settings at once.
			RS232Protocol protocol = b_send ? m_protocolTX : m_protocolRX;
			protocol.Type            = type;
			protocol.Format          = format;

			switch (protocol.Type)
			{
				// no protocol
				default:
					return;

				// Dalvator camera protocol
				case RS232_PROTOCOL_TYPE.DALVATOR:
                case RS232_PROTOCOL_TYPE.DALVATOR_POS_CRC:
					// Defaults apply even when format is given and is later found invalid, because
					// they are set before the format is parsed.
					protocol.STX        = 0x25;
                    protocol.ETX        = 0x0D;
					protocol.ACK	    = 0x06;
					protocol.NACK	    = 0x15;
                    protocol.UseACK     = true;
					protocol.Wait4ACK   = false;
					protocol.Timeout    = 1000;
                    if(null != format && "" != format)
                    {
                        char[] delim    = {','};
                        String [] param = format.Split(delim);

                        // Format is "STX,ETX[,ACK[,NACK[,timeout]]]" with decimal values. For
                        // example, "37,13,6,21,500" sets a 500 ms timeout.
                        if(param.Length < 2)
                        {
							m_iRS232.Error(this, "Error int Dalvator 'format' specification. Default settings are applied.", null);
                            return;
                        }

                        protocol.STX = byte.Parse(param[0]);
                        protocol.ETX = byte.Parse(param[1]);

						// optionally overrule default ack/noack nd timeout setting
						if(param.Length > 2)
						{
							protocol.UseACK = true;
							protocol.ACK    = byte.Parse(param[2]);
							if (param.Length > 3)
							{
								protocol.NACK = byte.Parse(param[3]);
								if (param.Length > 4)
								{
									protocol.Timeout = int.Parse(param[4]);
								}
							}
                        }
						else
						{
							// With only STX and ETX given, ACK handling is turned off for this
							// direction.
							protocol.UseACK = false;
						}
                    }
				break;

				// echo form of handshake
				case RS232_PROTOCOL_TYPE.ECHO:
					protocol.Wait4Echo     = false;
                    if(null == format || "" == format)
                    {
                        protocol.Timeout    = 1000;
                    }
                    else
                    {
                        // For ECHO, format is the timeout in milliseconds. A non-numeric value
                        // throws out of SetProtocol to the caller.
                        protocol.Timeout    = int.Parse(format);
                    }
					
					break;

				case RS232_PROTOCOL_TYPE.TERMINATOR:
					// For TERMINATOR, format must be the decimal ETX value. Null or empty input
					// throws here.
					protocol.ETX  = byte.Parse(format);
					break;
			}
		}
		
		//--------------------------------------------------------------------------
		// Processing of the received data buffers is done in this separate thread.
		public void ThreadProcess()
		{
			try
			{
				while (!m_b_isClosing)
				{
					if (m_processEvent.WaitOne())
					{
						// The event is reset before draining the list, so a Set that arrives
						// during the drain still triggers another pass.
						m_processEvent.Reset();
						if (m_b_isClosing) return;

						DataBuffer readBuffer;
						lock (m_bufferList)
						{
							// Only the list access is locked. The callback runs outside the lock
							// so the receive path is not blocked while messages are handled.
							readBuffer = m_bufferList.Read();
						}
						while (readBuffer != null)
						{
							string strIn = CreateDataIn(readBuffer, false);
							string strHexIn = CreateDataIn(readBuffer, true);
							m_iRS232.DataIn(this, readBuffer, strIn, strHexIn);
							readBuffer.Clear();
							lock (m_bufferList)
							{
								readBuffer = m_bufferList.Read();
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				m_iRS232.Error(this, "Exception error", e.ToString());
				if (!m_b_isClosing)
				{
					// On an unexpected exception the worker starts a replacement of itself with a
					// fresh event, so processing goes on unless the component is closing.
					m_processEvent = new ManualResetEvent(false);
					m_threadProcess = new Thread(new ThreadStart(ThreadProcess));
					m_threadProcess.Start();
				}
			}
		}

        public String Parity2String(Parity parity)
        {
            switch (parity)
            {
                case Parity.Even:  return "even";
                case Parity.Odd:   return "odd";
                case Parity.Mark:  return "mark";
                case Parity.Space: return "space";
                case Parity.None:
                default:           return "none";
            }
        }

        public Parity String2Parity(String parity)
        {
            switch (parity)
            {
                case "even":  return Parity.Even;
                case "odd":   return Parity.Odd;
                case "mark":  return Parity.Mark;
                case "space": return Parity.Space;
                case "none":
                default:      return Parity.None;
            }
        }

        public String StopBits2String(StopBits stopBits)
        {
            switch (stopBits)
            {
                case StopBits.OnePointFive: return "1.5";
                case StopBits.Two:          return "2";
                case StopBits.One:
                default:                    return "1";
            }
        }

        public StopBits String2StopBits(String stopBits)
        {
            switch (stopBits)
            {
                case "2":   return StopBits.Two;
                case "1.5": return StopBits.OnePointFive;
                case "1":
                default:    return StopBits.One;
            }
        }

        public String Handshake2String(Handshake handShake)
        {
            switch (handShake)
            {
                case Handshake.XOnXOff:               return "XonXoff";
                case Handshake.RequestToSend:         return "RequestToSend";
                case Handshake.RequestToSendXOnXOff:  return "RequestToSendXOnXOff";
                case Handshake.None:
                default:                              return "none";
            }
        }

        public Handshake String2Handshake(String handShake)
        {
            switch (handShake)
            {
                case "XonXoff":               return Handshake.XOnXOff;
                case "RequestToSend":         return Handshake.RequestToSend;
                case "RequestToSendXOnXOff":  return Handshake.RequestToSendXOnXOff;
                case "none":
                default:                      return Handshake.None;
            }
        }

		//--------------------------------------------------------------------------
		// Process start proceduere.
		//
		// - port. COM port (com1, com2 ...)
		// - baudRate. The baudRate
		// - parity. The type of parity
		// - dataBits. The number of databits
		// - stopBits. Number of stopBits in a byte, optionally .5
		// - handshake. Type of handshake used between PC and device
        // - writeTimeout. Value of writeTimeout
        // - readTimeout. Value of readTimeout
		// - bufferCount. Number of internal buffers
		// - bufferSize. Number of bytes per buffer
		//
        // return
        // - true if opening of serial port was successful, else false.
		public bool Start(String port, int baudRate, String parity, int dataBits, String stopBits, String handshake, int writeTimeout, int readTimeout, uint bufferCount, uint bufferSize)
		{
            // The threads of a run ended by Stop have been told to end; they do so first, so
            // that a component reused after Stop runs one of each.
            if (m_b_isClosing)
            {
                if (null != m_threadProcess)
                {
                    m_threadProcess.Join();
                }
                if (null != m_threadReceive)
                {
                    m_threadReceive.Join();
                }
            }

            // Cleared first so a component reused after Stop can run its process thread again.
            m_b_isClosing = false;

			try
			{
				if (!IsOpen)
				{
					// set serial port parameters
					PortName	= port;
					BaudRate	= baudRate;
					Parity		= String2Parity(parity);
					DataBits	= dataBits;
					StopBits	= String2StopBits(stopBits);
					Handshake	= String2Handshake(handshake); 
					DtrEnable   = false;
					RtsEnable   = false;

					//start process thread
					m_threadProcess = new Thread(new ThreadStart(ThreadProcess));
					// The thread starts before m_bufferList is created. It blocks on the event and
					// only touches the list after the first Set.
					m_threadProcess.Start();

					//apply port settings
					WriteTimeout      = writeTimeout == 0? CNT_BUFFER: writeTimeout;
					ReadTimeout       = readTimeout == 0? CNT_BUFFER : readTimeout;

                    // set buffer properties of internal RS232 buffer			
                    bufferSize          = (uint)(bufferSize != 0? (int)bufferSize :SZ_RX_BUFFER);
                    bufferCount         = (uint)(bufferCount != 0 ? (int)bufferCount : CNT_BUFFER);

                    // Create rs232 buffers
					m_rs232BufRX        = new byte[bufferSize];             //max bufferSize bytes in a single rs232 order
					m_bufferList		= new DataBufferList(bufferCount, bufferSize);

					// Set read buffer size of the serial port
					ReadBufferSize      = (int)bufferSize;

					// If Open throws, the process thread is already running. The error is reported
					// and false is returned.
					Open();

					// Mono never raises DataReceived: there a thread of its own hands what
					// arrives to the same handler.
					if (null != Type.GetType("Mono.Runtime"))
					{
						m_threadReceive = new Thread(new ThreadStart(ThreadReceive));
						m_threadReceive.Start();
					}
                    return (IsOpen);
				}
                return true;
			}
			catch (Exception e)
			{
				m_iRS232.Error(this, "Exception error", e.ToString());
			}
            return false;
		}

		//--------------------------------------------------------------------------
		// Process the data received from the serial port. Events called in this
        // method return (call back) immediatly to calling thread. Otherwise (race)
        // conditions could occur during multithreaded reception.
        //
        // input
        // - data. The buffer holding the data read from the serial port.
        // - start. the start index in the buffer from which data is valid.
        // - stop. the end index of the buffer up to which data is valid.
		private void ProcessData(byte[] data, uint start, uint stop)
		{
			// Runs on the serial receive thread. Data is split into messages at each ETX and
			// queued, and the worker is woken only after the lock is released.
			try
			{
				bool b_notify = false;
				lock (m_bufferList)
				{
					switch (m_protocolRX.Type)
					{
						//search buffer for the ETX byte that ends a message
						case RS232_PROTOCOL_TYPE.DALVATOR:
                        case RS232_PROTOCOL_TYPE.DALVATOR_POS_CRC:
						case RS232_PROTOCOL_TYPE.TERMINATOR:
							{
								// Marks reception as busy while a message may still be incomplete.
								// Send resets this flag if it finds it still set.
								m_protocolRX.IsFree = false;
			                    int index = FindByte(data, start, stop, m_protocolRX.ETX);
								while(index != -1 && start <= stop)
								{
                                    if (RS232_PROTOCOL_TYPE.DALVATOR == m_protocolRX.Type || RS232_PROTOCOL_TYPE.DALVATOR_POS_CRC == m_protocolRX.Type)
                                    {
                                        if(m_protocolRX.UseACK)
                                        {
                                            // An ACK goes back for each ETX found, before the
                                            // message is checked. Checksum validation happens
                                            // later, in Decode on the worker thread.
                                            Write(m_protocolRX.ACK);
                                        }
                                    }
																	
									b_notify = true;
									bool b_overflow;         // If there is overflow in the buffer
									bool b_overwrite;        // If a buffer is overwritten
									// The message is written including its ETX, with last set to
									// true, so the buffer is closed and queued for the worker.
									m_bufferList.Write(data, start, (uint)index - start + 1, true, out b_overflow, out b_overwrite);
									if(b_overflow)
									{
										m_iRS232.Error(this, "Buffer overflow error", null);
									}
									if(b_overwrite) 
									{
										m_iRS232.Error(this, "Buffers are all full -> overwritten", null);
									}
									// Searching resumes just after the ETX. When the ETX is the
									// final byte, start ends up past stop and the loop exits.
									start = (uint)(index + 1);
									index = FindByte(data, start, stop, m_protocolRX.ETX);
								}
			                
								if(start <= stop)
								{
									bool b_overflow;         // If there is overflow in the buffer
									bool b_overwrite;        // If a buffer is overwritten
									// Bytes after the last ETX are an incomplete message. They are
									// written with last set to false so the next chunk can
									// continue the same buffer.
									m_bufferList.Write(data, start, stop-start+1, false, out b_overflow, out b_overwrite);
			                    
									if(b_overflow)
									{
										m_iRS232.Error(this, "Buffer overflow error", null);
									}
									if(b_overwrite) 
									{
										m_iRS232.Error(this, "Buffers are all full -> overwritten", null);
									}

									m_protocolRX.IsFree = false;
								}
								else
								{
									m_protocolRX.IsFree = true;
								}

								break;
							}

						//buffer everything
						case RS232_PROTOCOL_TYPE.NONE:
						case RS232_PROTOCOL_TYPE.ECHO:
						default:
							{
								b_notify = true;
								bool b_overflow;         // If there is overflow in the buffer
								bool b_overwrite;        // If a buffer is overwritten
								m_writeBuffer = m_bufferList.Write(data, start, stop-start+1, true, out b_overflow, out b_overwrite);

								if(b_overflow)
								{
									m_iRS232.Error(this, "Buffer overflow error", null);
								}
								if(b_overwrite) 
								{
									m_iRS232.Error(this, "Buffers are all full -> last one is overwritten", null);
								}

                                // Write back same data in case of Echo Link
                                if (RS232_PROTOCOL_TYPE.ECHO == m_protocolRX.Type)
                                {
                                    // In ECHO mode received bytes are sent back unchanged, making
                                    // this end behave as the echo device.
                                    Write(data, (int)start, (int)(stop-start) + 1);
                                }

								break;
							}
					}
			    }

				// notify (triggers ProcessEvent) only after data has bee read from serialport and 
				// if at least one complete message is received.
				if(b_notify)
				{
					// The worker is only signalled when something was queued, and never while
					// m_bufferList is locked.
					m_processEvent.Set(); // Process event outside lock to avoid deadlock
				}
			}
			catch (Exception e)
			{
                if (!m_b_isClosing && IsOpen)
                {
                    m_iRS232.Error(this, "Exception error", e.ToString());
                }
			}
		}

        //------------------------------------------------
        // Filter the incoming rs232 data for ACK and NACK
        private bool Filter(byte[] data, ref int count, byte filter)
        {
            int shift = 0;
            for (int i = 0; i < count; i++)
            {
                if (shift > 0)
                {
                    data[i - shift] = data[i];
                }

                if (filter == data[i])
                {
                    shift++;
                }
            }

            count -= shift;
            return 0 != shift;
        }

		//------------------------------------------------
		// Incoming data from serial port.
		private void OnReceived(object sender, SerialDataReceivedEventArgs e) 
		{
		    try 
		    {
				while (BytesToRead > 0) 
				{
				    int length;                                  // number of bytes received
				    if ((length = Read(m_rs232BufRX, 0, m_rs232BufRX.Length)) > 0) 
				    {
					    Log("< ", m_rs232BufRX, 0, length);      // log incoming data

                        uint start = 0;
                        bool b_ack = false;
                        bool b_nack = false;

                        // additional processing for protocol
                        if(m_protocolTX.UseACK)
                        {
                            // Any ACK or NACK value in the stream is removed, even inside payload
                            // data, so those byte values can never reach the message buffers.
                            b_ack  = Filter(m_rs232BufRX, ref length, m_protocolTX.ACK);
                            b_nack = Filter(m_rs232BufRX, ref length, m_protocolTX.NACK);
                        }

                        switch(m_protocolTX.Type)
                        {
                            case RS232_PROTOCOL_TYPE.DALVATOR:
                                // Only a reply that arrives while Send is waiting can release it.
                                // ACK or NACK bytes outside that window are dropped.
                                if (m_protocolTX.UseACK && m_protocolTX.Wait4ACK)
                                {
                                    if (b_ack)
                                    {
                                        m_protocolTX.Wait4ACK = false;
                                        m_b_ack = true;
									    m_protocolTX.TimeoutEvent.Set(); // trigger blocking send event
                                    } 
                                    else if (b_nack)
                                    {
                                        m_protocolTX.Wait4ACK = false;
                                        m_iRS232.Error(this, "Error in '" + RS232_PROTOCOL_TYPE.DALVATOR + "' protocol. Received an NACK.", null);
									    // On NACK the event is set but m_b_ack stays false, so
									    // Send counts a failed attempt and retransmits.
									    m_protocolTX.TimeoutEvent.Set(); // NACK: release the blocking send event, the ACK flag stays reset
                                    }
                                }
							        
							    break;
                            case RS232_PROTOCOL_TYPE.ECHO:
                                {
                                    if (m_protocolTX.Wait4Echo)
                                    {
                                        m_protocolTX.Wait4Echo = false;
                                        // Only the first byte of this read is compared with the
                                        // expected echo. On a match it is consumed by moving start
                                        // to 1.
                                        if (m_protocolTX.Echo == m_rs232BufRX[0])
                                        {
                                            m_b_ack = true;
                                            start = 1;
                                        }
                                        else
                                        {
                                            m_iRS232.Error(this, "Error in '" + RS232_PROTOCOL_TYPE.ECHO + "' protocol. Received unexpected data.", null);
                                        }

                                        m_protocolTX.TimeoutEvent.Set();
                                    }

                                    break;
                                }
                        }

				        // Process the remaining data (the echoed byte is skipped)
                        if (length - start > 0)
                        {
					        ProcessData(m_rs232BufRX, start, (uint)(length - 1));
                        }
				    }
				}
		    } 
		    catch (Exception ex) 
		    {
		        m_iRS232.Error(this, "Exception error", ex.ToString());
		    }
		}

		//------------------------------------------------
		// Incoming data where the serial port raises no DataReceived (Mono): wait
		// for data and hand it to OnReceived until the port is closed.
		private void ThreadReceive()
		{
			try
			{
				while (!m_b_isClosing && IsOpen)
				{
					if (BytesToRead > 0)
					{
						OnReceived(this, null);
					}
					else
					{
						Thread.Sleep(10);
					}
				}
			}
			catch (Exception e)
			{
				if (!m_b_isClosing)
				{
					m_iRS232.Error(this, "Exception error", e.ToString());
				}
			}
		}

		//------------------------------------------------
		// Forward the serialport error to the interface.
		private void OnError(object sender, SerialErrorReceivedEventArgs e)
		{
            // Both buffers are discarded before the error is reported, so any partial message
            // pending in the driver is lost.
            DiscardInBuffer();
            DiscardOutBuffer();
			m_iRS232.Error(this, "RS232 Exception thrown by SerialPort", e.EventType.ToString());
		}

        //--------------------------------------------------------------------------
        // Closes the RS232 resource. The process thread is signalled to stop and
        // the logging file is closed.
		public void Stop()
		{
			try
			{
				// reset the flags to avoid a deadlock in the send procedure
				m_protocolRX.IsFree = true;
                m_protocolTX.IsFree = true;

				// at this point the serial port should be closed...
                m_b_isClosing = true; //flag for exception handling on serial port
				// Sets the event after the closing flag so the process thread wakes, sees the flag
				// and exits.
				m_processEvent.Set();
				if(IsOpen)
				{
					Close();
				}

				//close logging file
				SetLogging(null, false, false);
			}
			catch(Exception e)
			{
				m_iRS232.Error(this, "Exception error", e.ToString());
			}
		}

		//--------------------------------------------------------------------------
		// Process the incoming data set, convert the string buffer into a byte-
		// buffer.
		//
		// Input
		// - data. Input data
		// - b_hex. If true hex form are applied else pure ASCII.
		// 
		// returns
		// - Byte buffer containing the results
        public byte[] Format2Buffer(String data, bool b_hex)
        {
            try
            {
                byte[] buf;
                int size;
                // convert seting to hexadecimal string
                if (b_hex)
                {
                    // In hex mode every two characters make one byte, and an odd trailing
                    // character is ignored. "41420" becomes {0x41, 0x42}.
                    size    = data.Length/2;
					buf		= new byte[size];
                    for (int i = 0; i < size; i++)
                    {
                    	buf[i] = byte.Parse(data.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);
                    }
                }
                else // regular
                {
                    size = data.Length;
					buf  = new byte[size];
                    for (int i = 0; i < size; i++)
                    {
                        // Each character is cut to its low 8 bits, so characters above 255 lose
                        // their high byte.
                        buf[i] = (byte) data[i];
                    }
                }

                return buf;
            }
            catch (Exception e)
            {
                m_iRS232.Error(this, "Exception error", e.ToString());
            }            
			return null;
            
        }

        // -------------------------------------------------------------------------
        // This function is added to support user scripts. The EPOS user scripts do
        // not work with SHORT types, and do not accept the overloaded version of
        // this function, therefor the following was added.

        // -------------------------------------------------------------------------
        // Send one byte to the serial port using protocol.
        //
        // Input
        // - send. The byte that has to be send over the serial port.
        //
        // Output
        // - true is success else false.
        public bool Send(byte send)
        {
            // Uses the shared one-byte array, so Send and Write calls on different threads must
            // not overlap.
            m_sendByte[0]   = send;
            return Send(m_sendByte, 0, 1);
        }

		//--------------------------------------------------------------------------
		// Send the (encoded) command on the serial port. This function is 
		// synchronous blocking  for protocols that implement request messages.
		//
		// Input
		// - send. The buffer that has to be send over the serial port.
		// - offset. The buffer offset in the send buffer.
        // - count. Number of bytes to send.
		//
		// Output
		// - true is success else false.
        public bool Send(byte[] send, uint offset, uint count)
        {
            try
            {
                if (null == send)
                {
                    return false;
                }
                //send command...
                if (IsOpen)
                {
                    //flags aren't set correctly when a RX protocol is used and a TX protocol is not
                    //when this happens and the protocol is 'echo' a deadlock occurs
                    //the send protocol will be blocked by the IsFree Rx flag and so the systems is
                    //deadlocked, so the flags are checked and reset here

                    // flaglogic of protocol
                    if (!m_protocolRX.IsFree || !m_protocolTX.IsFree)
                    {
                        m_protocolRX.IsFree = true;
                        m_protocolTX.IsFree = true;
                        m_iRS232.Error(this, "Communication is down. The protocol has been reset.", null);
                    }

                    // handle the protocols
                    if (RS232_PROTOCOL_TYPE.ECHO == m_protocolTX.Type)
                    {
                        // chars are echoed back by the receiver
                        for (int i = 0; i < count; i++)
                        {
                            m_protocolTX.Echo = send[offset + i];   // bufer the requested echo
                            int retry = 0;                          // number of retries
                            m_b_ack = false;                        // reset ack flag
                            do
                            {
                                m_protocolTX.TimeoutEvent.Reset();      // reset the timeout manual event, for each try
                                m_protocolTX.Wait4Echo = true;
                                retry++;                                                // retry count
                                Write(send, (int)(offset + i), 1);                      // send single byte
                                // The echo is matched on the receive thread, which sets the event.
                                // A timeout only reports an error, and the loop then tries again.
                                if (!m_protocolTX.TimeoutEvent.WaitOne(m_protocolTX.Timeout, true)) // wait for event trigger...this should be the echoed char
                                {
                                    m_iRS232.Error(this, "Error while sending data over RS232.", "Timeout in '" + RS232_PROTOCOL_TYPE.ECHO + "' protocol " + ((retry <= 3)? "[RETRYING].":"[ABORTING]."));
                                }
                                m_protocolTX.Wait4Echo = false;
                            } while (!m_b_ack && retry <= 3);

                            if (!m_b_ack)
                            {
                                return false;
                            }
                        }
                    }
                    else if (RS232_PROTOCOL_TYPE.DALVATOR == m_protocolTX.Type && m_protocolTX.UseACK)
                    {
                        // DALVATOR with ACK sends the whole frame and blocks until ACK, NACK or
                        // timeout. It tries up to 4 times in all.
                        int retry = 0;                                 // number of retries
                        m_b_ack = false;                               // reset ACK flag
						m_protocolTX.IsFree = false;                   // busy
                        do
                        {
                            m_protocolTX.TimeoutEvent.Reset();             // timeout event is manual, reset for each try
                            m_protocolTX.Wait4ACK = true;
                            Write(send, (int)offset, (int)count);      // send full buffer
                            retry++;                                              // count transmits
                            if (!m_protocolTX.TimeoutEvent.WaitOne(m_protocolTX.Timeout,true)) // waits (blocks) till TimeoutEvent  is 'set' by receiving ACK or timeout expires
                            {
                                m_protocolTX.Wait4ACK = false;
                                m_iRS232.Error(this, "Error while sending data over RS232.", "Timeout in '" + RS232_PROTOCOL_TYPE.DALVATOR + "' protocol " + ((retry <= 3) ? "[RETRYING]." : "[ABORTING]."));
                            }
                        } while (!m_b_ack && retry <= 3);      // repeat up to 4 times

						m_protocolTX.IsFree = true;          // handshake is done 

                        if (!m_b_ack)
                        {
                            return false;
                        }
                    }
                    else
                    {   // RS232_PROTOCOL_TYPE.NONE
                        Write(send, (int)offset, (int)count);
                    }

                    // done
                    return true;
                }
            }
            catch (Exception e)
            {
                if (!m_b_isClosing)
                {
                    m_iRS232.Error(this, "Exception error", e.ToString());
                }
            }

            // Reached when the port is closed or an exception is caught: nothing was sent.
            return false;
        }

		// -------------------------------------------------------------------------
		// Write a single byte to the serial port.
		//
		// Input
		// - send. The byte to send over rs232.
		private void Write(byte send)
		{
			m_sendByte[0] = send;
			Write(m_sendByte, 0, 1);
		}

		// -------------------------------------------------------------------------
		// Write the send buffer to the serial port. A range of bytes can be send.
		//
		// Input
		// - send. The byte to send over rs232. 
		// - offset. The buffer position
        // - count. The number of bytes to send.
		private void Write(byte[] send, int offset, int count)
		{
			try
			{
				// With RTS handshaking the data is dropped, with only an error reported, whenever
				// CTS is low.
				if (Handshake == Handshake.RequestToSend || Handshake == Handshake.RequestToSendXOnXOff)
				{
					if (CtsHolding)
					{
						Log("> ", send, offset, count); //send out data gets logged as well.
						base.Write(send, offset, count);
					}
					else
					{
						m_iRS232.Error(this, "Error", "Not clear to send data over '" + PortName + "'");
					}
				} 
				else 
				{
					Log("> ", send, offset, count);     // log outgoing data
					base.Write(send, offset, count);
				}
			}
			catch (Exception e)
			{
				m_iRS232.Error(this, "Exception error", e.ToString());
			}
		}

		// -------------------------------------------------------------------------
		// Encode the command (protocol dependent) and send it.
		//
		// Input
		// - command. The string to send.
		// - b_hex. If true the command holds hex values else pure ASCII.
		//
		// return
		// - true if success.
		public bool Send(String command, bool b_hex)
		{
			try
			{
				if (null == command)
				{
					return false;
				}
				if (IsOpen)	
				{
					// hex text is turned into the characters it stands for before it is encoded
					if (b_hex)
					{
						byte[] hex = Format2Buffer(command, true);
						if (hex == null)
						{
							m_iRS232.Error(this, "Error during hex formatting. Can't send data.", null);
							return false;
						}
						command = DataBuffer.Format2String(hex, 0, (uint)hex.Length, false) + "";
					}
					// encode the command
					if ((command = Encode(command)) == null)
					{
						m_iRS232.Error(this, "Error during protocol encoding. Can't send data.", null);
			            return false;
					}
					byte[] buf = Format2Buffer(command, false);
					if (buf == null)
					{
						m_iRS232.Error(this, "Error during hex formatting. Can't send data.", null);
			            return false;
					}
					return Send(buf, 0, (uint)buf.Length);
					
	            }
			}
			catch (Exception e) 
			{
                if (!m_b_isClosing)
                {
                    m_iRS232.Error(this, "Exception error", e.ToString());
                }
			}
			return false;
		}
    
		// -------------------------------------------------------------------------
		// Search for a value in a buffer range
		//
		// Input
		// - data. The buffer to search.
		// - start. The buffer range start index
		// - stop. The buffer range stop index
		// - find. The value to find.
		// 
		// Return
		// - the buffer index if found, -1 if not found.
		private int FindByte(byte[] data, uint start, uint stop, byte find)
		{
			// stop is inclusive. The caller must keep stop within the array bounds.
			for(uint i = start; i <= stop; i++)
			{
			    if(find == data[i]) 
				{
					return (int)i;
				}
            }
			
			return -1;
		}

		//--------------------------------------------------------------------------
		// Open the logginfile. While this method is called (no error) and no 
		// 'terminate logging' hasn't been called the log file is available.
		// 
		// Input
		// - [in] loggingFile. The logging file, including path. Value 'null' 
        //                     terminates logging.
		// - [in] b_hex. Use hex formatted logging values (true) or ASCII.
		// - [in] b_info. Use additional logging info.
		public void SetLogging(String loggingFile, bool b_hex, bool b_info)
		{
			m_b_hexLogging = b_hex;
			m_b_info = b_info;
			
			// terminal logging
			if (m_swLog != null)
			{
				// Any open log file is closed first, so calling with null only stops logging.
				m_swLog.Close();
                m_swLog = null;
			}

			//open log file
			if (loggingFile != null)
			{
                String dir  = Path.GetDirectoryName(loggingFile);
                if (null != dir && "" != dir)
                {
                    if (!Directory.Exists(dir)) 
                    { 
                        Directory.CreateDirectory(dir); 
                    }
                }

				// An existing file is overwritten, not appended to.
				m_swLog = new StreamWriter(loggingFile);
				if (null != m_swLog)
				{
					m_swLog.AutoFlush = true;
				}
			}
		}

		// -------------------------------------------------------------------------
		// Can be used to initialize the current RS232 component with logging 
		// parameters from another RS232 component. The purpose is to avoid that
		// logging is interrupted at the time of closing a serial port during
		// the switching of a protocol (and subsequently the logging).
		//
		// Input
		// - [in] rs232. The (open) RS232 component.
		public void SetLogging(RS232 rs232)
		{
			// The same StreamWriter is shared by both components. Stop or SetLogging on either one
			// closes it for both.
			m_swLog        = rs232.m_swLog;
			m_b_hexLogging = rs232.m_b_hexLogging;
			m_b_info       = rs232.m_b_info;
		}

		//--------------------------------------------------------------------------
		// Write logging information.
		//
		// Input
		// - [in] prefix. The send or reveived prefix of the log entry.
		// - [in] log. The data buffer to log.
		// - [in] index. Start index in the data buffer.
		// - [in] length. Number of bytes to log.
		public void Log(String prefix, byte[] log, int index, int length)
		{
			try
			{
                if ( m_swLog == null ) return;               // nothing to log...
				// The lock on the writer keeps entries from the send and receive threads from
				// mixing.
				lock (m_swLog)
				{
					if (m_b_info)
					{
						DateTime dt = DateTime.Now;
						String date = dt.Year + "/" + dt.Month + "/" + dt.Day;
						date = date + "-" + dt.Hour.ToString("00") + ":" + dt.Minute.ToString("00") + ":" + dt.Second.ToString("00") + "." + dt.Millisecond.ToString("000") + " - ";

						m_swLog.Write(date + prefix);
					}

					if (m_b_hexLogging)
					{
						for (int i = index; i < index + length; i++)
						{
							m_swLog.Write(log[i].ToString("X").PadLeft(2, '0'));
						}
					}
					else
					{
						for (int i = index; i < index + length; i++)
						{
							m_swLog.Write((char)log[i]);
						}
					}

					if (m_b_info)
					{
						// A line break is written only in info mode. Without it, all traffic runs
						// together on one line.
						m_swLog.Write("\r\n");
					}
				}
			}
			catch (Exception e)
			{
				m_iRS232.Error(this, "Exception error", e.ToString());
			}
		}
	}
}
