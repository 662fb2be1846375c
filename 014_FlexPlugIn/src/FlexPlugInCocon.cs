/*
 * Connects to a microphone control server over TCP and turns its microphone on and off messages
 * into plug-in events for the Flex host. TcpConnection reads the socket in chunks on a background
 * thread and passes each chunk as ISO-8859-1 text to OnDataArrival. FlexPlugInCocon subscribes in
 * Start, reassembles carriage-return terminated messages across chunks in _pendingData, strips
 * their framing and hands each to ProcessCommand. ProcessCommand remembers names per microphone
 * and raises micon or micoff events with a running update counter. Stop unsubscribes and closes
 * the socket, which ends the reading thread.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Threading;

using FlexInterop;

namespace FlexPlugIn
{
    /// <summary>
    /// Client side of one TCP connection whose reads run on a dedicated thread; its events are
    /// raised on that thread, not on the caller's.
    /// </summary>
    public class TcpConnection
    {
        private System.Threading.Thread _listenThread;
        public event Action<string> OnDataArrival;
        public event Action<string> OnError;
        /// <summary>
        /// Loop flag read by the receiving thread; cleared by StopTcpClient, and by Start before it
        /// replaces an existing thread.
        /// </summary>
        private bool m_b_running;
        
        private TcpClient m_client;
        private NetworkStream m_stream;

        private System.Net.IPAddress m_ipAddress;
        private int m_port;

        /// <summary>
        /// Stores the endpoint and starts a highest-priority thread that connects and reads.
        /// Connect runs on that thread, so connection failures arrive later through OnError and are
        /// not thrown from this call.
        /// </summary>
        public void Start(System.Net.IPAddress ipAddress, int port)
        {
            m_ipAddress = ipAddress;
            m_port = port;

            if (_listenThread != null)
            {
                m_b_running = false;
                System.Threading.Thread.Sleep(100);
                _listenThread = null;
                System.Threading.Thread.Sleep(100);
            }

            _listenThread = new System.Threading.Thread(new System.Threading.ThreadStart(StartTcpClient));
            _listenThread.Priority = System.Threading.ThreadPriority.Highest;
            m_b_running = true;
            _listenThread.Start();
        }

        /// <summary>
        /// Closing the stream unblocks a thread waiting in Read. The thread then sees the cleared
        /// flag and ends without raising OnError.
        /// </summary>
        public void Stop()
        {
            try
            {
                StopTcpClient();
                System.Threading.Thread.Sleep(100);
                if (_listenThread != null)
                {
                    _listenThread = null;
                    System.Threading.Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: {0}", ex);
            }
        }

        /// <summary>
        /// Thread body: connects, then reads up to 256 bytes at a time until the flag clears or the
        /// peer closes, which Read reports as 0 bytes. A chunk can end in the middle of a message,
        /// so consumers must buffer.
        /// </summary>
        void StartTcpClient()
        {
            try
            {
                m_client = new TcpClient();
                m_client.Connect(m_ipAddress, m_port);
                m_stream = m_client.GetStream();

                while (m_b_running)
                {
                    byte[] bytes = new byte[256];
                    int readBytes = m_stream.Read(bytes, 0, bytes.Length);
                    if (readBytes == 0)
                        break;
                    // ISO-8859-1 maps every byte to exactly one character, so a chunk boundary
                    // never splits a character.
                    string received = Encoding.GetEncoding("iso-8859-1").GetString(bytes, 0, readBytes);
                    if(OnDataArrival!=null)
                        OnDataArrival(received);
                }
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("Exception: {0}", ex);
                // Failures after a deliberate stop are only logged; only failures while running
                // reach OnError.
                if (m_b_running && OnError != null)
                    OnError(ex.ToString());
            }
        }

        void StopTcpClient()
        {
            try
            {
                // Cleared before closing so the reading thread treats the resulting exception as a
                // stop.
                m_b_running = false;
                if (m_stream != null)
                {
                    m_stream.Close();
                }
                if (m_client != null)
                {
                    m_client.Close();
                }
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("Exception: {0}", ex);
            }
        }
    }

    /// <summary>
    /// Start and Stop manage the connection, and incoming text is parsed into commands. Microphone
    /// changes are reported to the host through m_iFlexPlugIn.
    /// </summary>
    public class FlexPlugInCocon : FlexPlugInBase, IFlexPlugIn
    {
        /// <summary>
        /// The first payload character selects the command: upper case switches a microphone on,
        /// lower case switches it off.
        /// </summary>
        private const string COCON_CMD_MIC_ON = "M";
        private const string COCON_CMD_MIC_OFF = "m";
        private const string COCON_CMD_PRESIDENT_MIC_ON = "P";
        private const string COCON_CMD_PRESIDENT_MIC_OFF = "p";
        private const string EVENT_MIC_ON = "micon";
        private const string EVENT_MIC_OFF = "micoff";
        private TcpConnection _connection;
        /// <summary>
        /// Incremented for every on or off event and sent as StateUpdate; the first event carries
        /// 1.
        /// </summary>
        private int _statusupdate = 0;
        /// <summary>
        /// Last name seen per microphone number, so an off event can report the name from the
        /// matching on event.
        /// </summary>
        private Dictionary<int, string> _delegatenames;
        /// <summary>
        /// Text after the last carriage return of earlier chunks, prepended to the next chunk.
        /// </summary>
        private string _pendingData = "";
        /// <summary>
        /// The single character that byte 0x0D decodes to in ISO-8859-1, the carriage return that
        /// ends each message.
        /// </summary>
        private char[] _splitChars = Encoding.GetEncoding("iso-8859-1").GetChars(new byte[] { 0x0D });

        public override string Type()
        {
            return "cocon";
        }

        public override string Version()
        {
            return "1.0 - 2016/10/24";
        }

        public override string Author()
        {
            return "DEV";
        }

        public override string Description()
        {
            return "Flex plugin - CoCon TLVCAM5 camera protocol";
        }

        public FlexPlugInCocon(IFlexPlugIn iFlexPlugIn, Control parentControl)
            : base(iFlexPlugIn, parentControl)
        {
            _connection = new TcpConnection();
            _delegatenames = new Dictionary<int, string>();
        }

        public bool Start(string config)
        {
            var ip = "127.0.0.1";
            var port = 5003;
            char[] splitChars = new char[] { ':' };

            try
            {
                if (!String.IsNullOrEmpty(config))
                {
                    var configValues = config.Split(splitChars);
                    if (configValues.Length > 0)
                    {
                        ip = configValues[0];

                    }

                    if (configValues.Length > 1)
                    {
                        int.TryParse(configValues[1], out port);
                    }
                }

                if (_connection != null)
                {
                    // Discards any partial message from an earlier session before new data can
                    // arrive.
                    _pendingData = "";
                    _connection.OnDataArrival += _connection_OnDataArrival;
                    _connection.OnError += _connection_OnError;
                    _connection.Start(System.Net.IPAddress.Parse(ip), port);
                }

                return true;
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInCocon.Open", ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Unsubscribes before stopping, so an exception caused by closing the socket cannot reach
        /// the host.
        /// </summary>
        public bool Stop()
        {
            try
            {
                if (_connection != null)
                {
                    _connection.OnDataArrival -= _connection_OnDataArrival;
                    _connection.OnError -= _connection_OnError;
                    _connection.Stop();
                }
                return true;
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInCocon.Stop", ex.ToString());
            }
            return false;
        }

        public override bool Dispose()
        {
            // The receiving thread ends only when the connection is closed, so the program could
            // not end while connected.
            return Stop();
        }

        /// <summary>
        /// Runs on the receiving thread. Splitting on carriage returns gives complete messages
        /// followed by a last element that is empty or an unfinished message. That element is kept
        /// in _pendingData and nulled so the loop skips it. Example: pending "ab" plus "c\rde"
        /// processes "abc" and keeps "de".
        /// </summary>
        void _connection_OnDataArrival(string data)
        {
            if (!String.IsNullOrEmpty(data))
            {
                var commandList = (_pendingData + data).Split(_splitChars);
                _pendingData = commandList[commandList.Length - 1];
                commandList[commandList.Length - 1] = null;

                if (commandList != null)
                {
                    foreach (var command in commandList)
                    {
                        // Each message has one leading and four trailing framing characters, which
                        // are cut off; the length check keeps at least one payload character. A
                        // 12-character message yields characters 1 to 7.
                        if (!String.IsNullOrEmpty(command) && command.Length >= 6)
                        {
                            ProcessCommand(command.Substring(1, command.Length - 5));
                        }
                    }
                }
            }
        }

        void _connection_OnError(string info)
        {
            m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInCocon.Connection", info);
        }

        /// <summary>
        /// Forwards errors to the host with this plug-in as the source.
        /// </summary>
        public bool FlexPlugInError(FlexPlugInBase flexPlugIn, string pluginError, string info)
        {
            return m_iFlexPlugIn.FlexPlugInError(this, pluginError, info);
        }


        /// <summary>
        /// Events from other plug-ins are not handled and always return false.
        /// </summary>
        public bool FlexPlugInEvent(FlexPlugInBase flexPlugIn, string pluginEvent, FlexInterop.FlexArgList eventArgs, string info)
        {
            return false;
        }


        /// <summary>
        /// Payload layout: one command character, a four-digit microphone number, then, for on
        /// commands, an optional name; "M0012 Chair" gives microphone 12 named "Chair". A payload
        /// under five characters or a non-numeric number throws and is reported to the host.
        /// Unknown command characters are ignored.
        /// </summary>
        private void ProcessCommand(string command)
        {


            if (String.IsNullOrEmpty(command))
            {
                return;
            }

            try
            {
                var commandType = command.Substring(0, 1);

                switch (commandType)
                {
                    // President and delegate microphones are handled the same way.
                    case COCON_CMD_PRESIDENT_MIC_ON:
                    case COCON_CMD_MIC_ON:

                        int micNr = Int32.Parse(command.Substring(1, 4));
                        string name = command.Substring(5, command.Length - 5).Trim();
                        if (String.IsNullOrEmpty(name))
                        {
                            // An empty name is replaced, so microphone 12 becomes "Micro12"
                            // without leading zeros.
                            name = "Micro" + micNr.ToString();
                        }

                        if (_delegatenames.ContainsKey(micNr))
                        {
                            _delegatenames[micNr] = name;
                        }
                        else
                        {
                            _delegatenames.Add(micNr, name);
                        }
                        
                        _statusupdate++;

                        var flexArgList = new FlexInterop.FlexArgList();
                        flexArgList.Add("Name", name);
                        flexArgList.Add("Micro", micNr.ToString());
                        flexArgList.Add("StateUpdate", _statusupdate.ToString());

                        m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_MIC_ON, flexArgList, "Microphone " + micNr + " state = ON");

                        break;

                    case COCON_CMD_PRESIDENT_MIC_OFF:
                    case COCON_CMD_MIC_OFF:

                        micNr = Int32.Parse(command.Substring(1, 4));

                        if (_delegatenames.ContainsKey(micNr))
                        {
                            name = _delegatenames[micNr];
                        }
                        else
                        {
                            // With no earlier on event for this microphone, the same fallback name
                            // is used.
                            name = "Micro" + micNr.ToString();
                        }

                        _statusupdate++;

                        flexArgList = new FlexInterop.FlexArgList();
                        flexArgList.Add("Name", name);
                        flexArgList.Add("Micro", micNr.ToString());
                        flexArgList.Add("StateUpdate", _statusupdate.ToString());

                        m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_MIC_OFF, flexArgList, "Microphone " + micNr + " state = OFF");

                        break;
                }
            }
            catch (Exception ex)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInCocon.ProcessCommand", ex.ToString());
            }
        }
    }
}
