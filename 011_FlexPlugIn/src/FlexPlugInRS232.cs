/*
 * Adapts a serial-port object to the plug-in host: host and interface calls are forwarded to one
 * RS232 instance, and that instance calls back into Error and DataIn. Outgoing data arrives either
 * through Send, which raises a dataout event after a successful write, or through DataSink, which
 * other plug-ins call with a small array describing the payload. Incoming data is passed to each
 * registered sink client in string or byte form, then raised to the host as a datain event
 * carrying text and hex. Most calls catch exceptions and report them through the host's error
 * callback instead of throwing. Protocols are chosen per direction by name and mapped to the port
 * object's protocol types.
 */
using System;
using System.IO.Ports;
using FlexInterop;
using FlexPlugIn;
using rs232;

namespace FlexPlugIn {
    /// <summary>
    /// Implements IRS232 so the RS232 object, created with this instance as its owner, can call
    /// back into Error and DataIn.
    /// </summary>
    public class FlexPlugInRS232 : FlexPlugInBase, IRS232 {
        #region constants

        /// <summary>
        /// Event names raised to the host: DataIn raises datain and Send raises dataout.
        /// </summary>
        public const string EVENT_DATAIN = "datain";
        public const string EVENT_DATAOUT = "dataout";
        /// <summary>
        /// Argument keys for those events; datain carries both text and hex forms, while dataout
        /// carries only the text that was passed to Send.
        /// </summary>
        public const string ARG_DATAIN = "DataIn";
        public const string ARG_DATAINHEX = "DataInHex";
        public const string ARG_DATAOUT = "DataOut";
        public const string ARG_DATAOUTHEX = "DataOutHex";

        // protocol string constants
        public const string RS232_PROTOCOL_TELEVIC = "televic";
        public const string RS232_PROTOCOL_TORDAVEL_XL = "tordavel_xl";
        public const string RS232_PROTOCOL_TERMINATOR = "terminator";
        public const string RS232_PROTOCOL_ECHO = "echo";
        /// <summary>
        /// SetProtocol treats any unrecognized protocol name the same way as this one.
        /// </summary>
        public const string RS232_PROTOCOL_NONE = "none";

        #endregion

        #region properties

        /// <summary>
        /// Single port object owned by this plug-in; it stays null if construction fails, and later
        /// calls then fail inside their own try blocks and are reported as errors.
        /// </summary>
        private RS232 m_rs232 = null;

        /// <summary>
        /// Returns the base class's sink client list itself, so callers see and change the same
        /// list.
        /// </summary>
        public System.Collections.ArrayList SinkClientList {
            get { return m_sinkClientList; }
        }

        #endregion

        public FlexPlugInRS232(IFlexPlugIn iFlexPlugIn, System.Windows.Forms.Control parentControl)
                : base(iFlexPlugIn, parentControl) {
            try {
                // Passing this lets the port object reach the Error and DataIn callbacks.
                m_rs232 = new RS232(this);
            } catch (Exception ex) {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error", ex.ToString());
            }
        }

        #region IFlexPlugIn implementation

        public override string Type() {
            return "rs232";
        }

        public override string Version() {
            return "0.02 - 2006/04/18";
        }

        public override string Author() {
            return "JQX";
        }

        public override string Description() {
            return "Flex plugin - RS232 communication";
        }

        /// <summary>
        /// Always returns true; unlike Stop, any exception from stopping the port is swallowed
        /// rather than reported.
        /// </summary>
        public override bool Dispose() {
            try {
                m_rs232.Stop();
            } catch (Exception) {
            }

            return true;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Maps a protocol name to the port object's protocol type for one direction: b_send false
        /// sets receive, true sets transmit. Example: "terminator" with a null or empty format
        /// reports an error and leaves that direction unchanged, while an unknown name such as
        /// "xyz" falls back to NONE.
        /// </summary>
        private void SetProtocol(string protocol, string format, bool b_send) {
            try {
                switch (protocol) {
                    case RS232_PROTOCOL_NONE:
                        m_rs232.SetProtocol(RS232_PROTOCOL_TYPE.NONE, format, b_send);
                        break;
                    case RS232_PROTOCOL_TELEVIC:
                        m_rs232.SetProtocol(RS232_PROTOCOL_TYPE.DALVATOR, format, b_send);
                        break;
                    case RS232_PROTOCOL_TORDAVEL_XL:
                        m_rs232.SetProtocol(RS232_PROTOCOL_TYPE.DALVATOR_POS_CRC, format, b_send);
                        break;
                    case RS232_PROTOCOL_TERMINATOR:
                        // The terminator protocol is the only one that requires a format; break
                        // skips the call, so the previous setting remains.
                        if (format == null || format.Length == 0) {
                            m_iFlexPlugIn.FlexPlugInError(this, "Error while setting RS232 protocol.", "Invalid 'format' specified.");
                            break;
                        }

                        m_rs232.SetProtocol(RS232_PROTOCOL_TYPE.TERMINATOR, format, b_send);
                        break;
                    case RS232_PROTOCOL_ECHO:
                        m_rs232.SetProtocol(RS232_PROTOCOL_TYPE.ECHO, format, b_send);
                        break;
                    default:
                        m_rs232.SetProtocol(RS232_PROTOCOL_TYPE.NONE, format, b_send);
                        break;
                }
            } catch (Exception e) {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error", e.ToString());
            }
        }

        #endregion

        #region IRS232 implementation

        /// <summary>
        /// Receive is set before transmit, and because the private overload catches its own
        /// exceptions, a failure on one side does not stop the other from being set.
        /// </summary>
        public void SetProtocol(string receiveProtocol, string receiveFormat, string transmitProtocol, string transmitFormat) {
            SetProtocol(receiveProtocol, receiveFormat, false);
            SetProtocol(transmitProtocol, transmitFormat, true);
        }

        public void SetReceiveProtocol(string protocol, string format) {
            SetProtocol(protocol, format, false);
        }

        public void SetSendProtocol(string protocol, string format) {
            SetProtocol(protocol, format, true);
        }

        /// <summary>
        /// Returns the port object's result, or false if it throws, after reporting the exception
        /// to the host.
        /// </summary>
        public bool Start(string port, int baudRate, string parity, int dataBits, string stopBits, string handshake, int writeTimeout, int readTimeout,
            uint bufferCount, uint bufferSize) {
            try {
                return m_rs232.Start(port, baudRate, parity, dataBits, stopBits, handshake, writeTimeout, readTimeout,
                    bufferCount, bufferSize);
            } catch (Exception ex) {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error", ex.ToString());
            }

            return false;
        }

        public void Stop() {
            try {
                m_rs232.Stop();
            } catch (Exception ex) {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error", ex.ToString());
            }
        }

        /// <summary>
        /// The dataout event is raised only when the port object reports success; a false result is
        /// not reported.
        /// </summary>
        public void Send(string send, bool b_isHexFormatted) {
            try {
                if (m_rs232.Send(send, b_isHexFormatted)) {
                    FlexArgList args = new FlexArgList();
                    args.Add(ARG_DATAOUT, send);

                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_DATAOUT, args, "Sent some data");
                }
            } catch (Exception ex) {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error", ex.ToString());
            }
        }

        /// <summary>
        /// Called by other plug-ins to push data out of the port; data[0] holds the payload and
        /// data[1] a format name. "string" (or a one-element array) sends text,
        /// "communication.string" sends text only when data[2] is "rx", and "byte[]" sends data[0]
        /// starting at data[2] for data[3] bytes.
        /// </summary>
        public override bool DataSink(FlexPlugInBase flexPlugIn, object[] data) {
            try {
                if (!m_rs232.IsOpen) {
                    return false;
                }

                // first parameter should always be string or byte[] object.
                if (data == null || data.Length == 0) {
                    return false;
                }

                // if there is only 1 parameter, assume it's a string
                if ((1 == data.Length) || ("string" == (string)data[1])) {
                    if (!(data[0] is string)) {
                        return false;
                    }

                    // Sent as plain text; the false flag means it is not treated as hex.
                    return m_rs232.Send((string)data[0], false);
                } else if ("communication.string" == (string)data[1]) {
                    // specific for datapackages.  This is a string from rx, discart the
                    // rest of the data.
                    if ("rx" == (string)data[2]) {
                        return m_rs232.Send((string)data[0], false);
                    }
                } else if ("byte[]" == (string)data[1]) {
                    // This branch needs data, format, start and count, with a byte array in
                    // data[0]. Any other shape returns false without sending.
                    if ((data.Length >= 4 && data[0] is byte[]) && (data[2] is UInt32 && data[3] is UInt32)) {
                        return m_rs232.Send((byte[])data[0], (UInt32)data[2], (UInt32)data[3]);
                    }

                    return false;
                }
            } catch (Exception ex) {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error", ex.ToString());
            }

            // Reached when a "communication.string" entry is not from "rx", when data[1] names an
            // unknown format, or after an exception.
            return false;
        }

        /// <summary>
        /// Hands the file and flags to the port object; DisableLogging uses the same call with a
        /// null file and both flags false.
        /// </summary>
        public void EnableLogging(string loggingFile, bool b_hex, bool b_info) {
            try {
                m_rs232.SetLogging(loggingFile, b_hex, b_info);
            } catch (Exception ex) {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error", ex.ToString());
            }
        }

        public void DisableLogging() {
            try {
                m_rs232.SetLogging(null, false, false);
            } catch (Exception ex) {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error", ex.ToString());
            }
        }

        #endregion

        #region RS232 callbacks

        /// <summary>
        /// Forwards port errors to the host and always reports them as handled by returning true.
        /// </summary>
        public bool Error(RS232 rs232, string error, string info) {
            m_iFlexPlugIn.FlexPlugInError(this, error, info);
            return true;
        }

        /// <summary>
        /// Each sink client gets a list built by its own CreateDataSinkList: text clients get the
        /// decoded string, the rest get buffer bytes from index 0 up to buffer.Index, and both are
        /// tagged "rx" with the port name. The host event is raised only after all clients have
        /// been served.
        /// </summary>
        public bool DataIn(RS232 rs232, DataBuffer buffer, string data, string dataHex) {
            try {
                // Create arguments
                FlexArgList args = new FlexArgList();
                FlexArg dataArg = args.Add(ARG_DATAIN, data);
                args.Add(ARG_DATAINHEX, dataHex);

                foreach (DataSinkClient client in base.DataSinkClientList) {
                    object[] o;

                    if (client.Format == "string" || client.Format == "communication.string") {
                        o = client.CreateDataSinkList(dataArg.Value, "rx", m_rs232.PortName);
                    } else {
                        o = client.CreateDataSinkList(buffer.Buffer, 0, buffer.Index, "rx", m_rs232.PortName);
                    }

                    // Delivery is synchronous, and an exception from any client stops the loop,
                    // skips the datain event and returns false after reporting it.
                    client.FlexPlugInBase.DataSink(this, o);
                }

                m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_DATAIN, args, "Received some data.");

                return true;
            } catch (Exception ex) {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error", ex.ToString());
            }

            return false;
        }

        #endregion     
    }
}
