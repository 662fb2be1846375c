using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using System.IO;

namespace tccp
{
    /// <summary>
    /// This is the base implementation of the Transfer Control & Configuration Protocol.
    /// TCCP give the opportunity to remote control devices, to manage the configuration
    /// of the device and to monitor the device inside a network.
    /// </summary>
    public class TCCP
    {
        #region Declaration
        // Protocol definition

        public const string TCCP_PACKET_TYPE_IDENTIFY = "idy";
        public const string TCCP_PACKET_TYPE_HELP = "hlp";
        public const string TCCP_PACKET_TYPE_CONNECT = "con";
        public const string TCCP_PACKET_TYPE_DISCONNECT = "dis";
        public const string TCCP_PACKET_TYPE_CALL = "cal";
        public const string TCCP_PACKET_TYPE_FUNCTION = "fnc";
        public const string TCCP_PACKET_TYPE_PROCESS = "pro";
        public const string TCCP_PACKET_TYPE_SET = "set";
        public const string TCCP_PACKET_TYPE_GET = "get";
        public const string TCCP_PACKET_TYPE_EVENT = "evt";
        public const string TCCP_PACKET_TYPE_MESSAGE = "msg";
        public const string TCCP_PACKET_TYPE_DATA = "dat";
        public const string TCCP_PACKET_TYPE_REPLY_POS = "rep";
        public const string TCCP_PACKET_TYPE_REPLY_NEG = "ren";
        public const string TCCP_PACKET_TYPE_REPLY_ONG = "reo";
        public const string TCCP_PACKET_TYPE_LIFECHECK = "lfc";

        private string m_name;
        private Guid m_GUID;
        private object m_userData;

        /// <summary>
        /// Name of this TCCP instance.
        /// </summary>
        public string Name
        {
            get
            {
                return (m_name);
            }

            set
            {
                m_name = value;
            }
        }

        /// <summary>
        /// Unique identifier of this TCCP instance.
        /// </summary>
        public Guid GUID
        {
            get
            {
                return (m_GUID);
            }
        }

        /// <summary>
        /// Free user defined data attached to this TCCP instance.
        /// </summary>
        public object UserData
        {
            get
            {
                return (m_userData);
            }

            set
            {
                m_userData = value;
            }
        }

        /// <summary>
        /// The interface of ITCCP is used to define the callback methods for the
        /// events if the device is called by the other party.
        /// </summary>
        protected ITCCP m_iTCCP = null;

        private int m_protocolID;

        /// <summary>
        /// The ProtocolID defines the internal representation of the underlying
        /// protocol.
        /// </summary>
        public int ProtocolID
        {
            get
            {
                return (m_protocolID);
            }

            set
            {
                m_protocolID = value;
            }
        }

        private BODY_TYPE m_bodyType;

        /// <summary>
        /// The content or body of the packets and replys can be formated in different
        /// ways. This parameter defines the usage of one of this representations.
        /// </summary>
        public BODY_TYPE BodyType
        {
            get
            {
                return (m_bodyType);
            }

            set
            {
                // Parsers are rebuilt only when the body type actually changes. The constructor
                // relies on the default field value differing from XML so that parsers exist after
                // construction, unless XML is that default.
                if (m_bodyType != value)
                {
                    m_bodyType = value;

                    // Ensure right BodyParser
                    switch (m_bodyType)
                    {
                        case BODY_TYPE.XML: m_packetBodyParser = new BodyParserXML();
                            m_replyBodyParser = new BodyParserXML();
                            break;
                        case BODY_TYPE.XML_ALIKE: m_packetBodyParser = new BodyParserXMLAlike();
                            m_replyBodyParser = new BodyParserXMLAlike();
                            break;
                        default: m_packetBodyParser = new BodyParser();
                            m_replyBodyParser = new BodyParser();
                            break;
                    }
                }
            }
        }

        private bool m_b_run;
        private bool m_b_connect;
        private TCCP_STATE m_state;

        /// <summary>
        /// Returns the current state of the device. It can be connected,
        /// disconnected or idle.
        /// </summary>
        public TCCP_STATE State
        {
            get
            {
                return (m_state);
            }
        }

        /// <summary>
        /// Returns true if the device is connected, false otherwise.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return (TCCP_STATE.CONNECTED == this.State);
            }
        }

        private string m_packetString;
        private Queue m_packetQueue;
        private ReplyList m_replyList;
        private ManualResetEvent m_eventPacket;
        private ManualResetEvent m_sleep;

        private int m_liveCheckInterval;

        /// <summary>
        /// The interval between two lifechecks (ping packets). TCCP is sending
        /// lifecheck packets to make sure the other party is still connected.
        /// </summary>
        public int LiveCheckInterval
        {
            get
            {
                return (m_liveCheckInterval);
            }

            set
            {
                // Values below 1 are raised to 1 second, so ThreadAlive never spins with a zero
                // wait.
                m_liveCheckInterval = value >= 1 ? value : 1;
            }
        }

        private uint m_liveCheckCount = 5;

        /// <summary>
        /// If several consecutive lifecheck packets are not answered the connection
        /// will be classified as lost. The defined amount of consecutive lost packets
        /// can be defined with LiveCheckCount.
        /// </summary>
        public uint LiveCheckCount
        {
            get
            {
                return (m_liveCheckCount);
            }

            set
            {
                // The "value >= 1" test on a uint is false only for 0, so 0 becomes 1. At least
                // one missed lifecheck is always needed before a disconnect.
                m_liveCheckCount = (uint)(value >= 1 ? value : 1);
            }
        }

        private bool m_liveCheckNotification = true;

        /// <summary>
        /// Gets or sets the live check notification flag.
        /// </summary>
        public bool LiveCheckNotification
        {
            get
            {
                return (m_liveCheckNotification);
            }

            set
            {
                m_liveCheckNotification = value;
            }
        }

        private int m_replyInterval;

        /// <summary>
        /// TCCP is waiting until the reply arrives for the defined time in seconds.
        /// </summary>
        public int ReplyInterval
        {
            get
            {
                return (m_replyInterval);
            }

            set
            {
                // Values below 1 are raised to 1, so a reply wait is never shorter than one
                // second.
                m_replyInterval = value >= 1 ? value : 1;
            }
        }

        private Thread m_threadConnect;
        private Thread m_threadAlive;
        private Thread m_threadQueue;

        private int m_sendID;

        private TCCPIdentification m_identification;

        /// <summary>
        /// Own identification of the device. It contains type, name, info and
        /// several version informations.
        /// </summary>
        public TCCPIdentification Identification
        {
            get
            {
                return (m_identification);
            }

            set
            {
                m_identification = value;
            }
        }
        
        private TCCPIdentification m_identificationRemote;

        /// <summary>
        /// Identification of the other party. Will be set after scaning, connecting etc.
        /// </summary>
        public TCCPIdentification IdentificationRemote
        {
            get
            {
                return (m_identificationRemote);
            }
        }

        private BodyParser m_packetBodyParser;
        private BodyParser m_replyBodyParser;

        /// <summary>
        /// Packet delimiters. They are public and writable, so both peers must use the same values
        /// for framing to work.
        /// </summary>
        public char STX = (char)0x02;
        public char ETX = (char)0x03;

        #endregion

        #region event definition
        public delegate bool EventHandlerSendData(
            TCCP tccp,
            EventArgs e);
        public event EventHandlerSendData OnSendData;
        #endregion

        #region DataLogging

        /// <summary>
        /// StreamWriter for dataLogging
        /// </summary>
        private StreamWriter m_dataLoggingFile = null;

        #endregion

        #region Constructor & destructor

        /// <summary>
        /// Standard constructor to crate new object from type TCCP.
        /// </summary>
        /// <param name="iTCCP">Defines the implementation of the callback implementations.</param>
        /// <param name="identification">Defines own identification.</param>
        public TCCP(ITCCP iTCCP, TCCPIdentification identification)
        {
            // Initialize new GUID
            m_GUID = System.Guid.NewGuid();

            // Initialize interface
            this.SetInterface(iTCCP);

            // Default: tccp
            this.ProtocolID = 1;

            // Default: XML
            this.BodyType = BODY_TYPE.XML;

            // Defined live check interval
            this.LiveCheckInterval = 15;

            // Wait for reply for three seconds
            this.ReplyInterval = 3;

            // Create the necessary events
            m_eventPacket = new ManualResetEvent(false);

            // Create Thread sleep
            m_sleep = new ManualResetEvent(false);

            // Create some variable
            m_b_run = false;
            m_packetString = null;
            m_replyList = new ReplyList();

            m_b_connect = false;

            SetState(TCCP_STATE.IDLE);

            // Delete handler
            OnSendData = null;

            // Set own (local) identification
            if (identification != null)
            {
                m_identification = identification;
            }
            else
            {
                // A placeholder identity is used when none is given, so the identify and connect
                // packets always have values to send.
                m_identification = new TCCPIdentification("Type UNKNOWN", "Name UNKNOWN", "Info UNKNOWN", "0.00", "0.00", "0.00");
            }
        }

        /// <summary>
        /// Changes the state and inform the interface about the state change.
        /// </summary>
        /// <param name="newState"></param>
        private void SetState(TCCP_STATE newState) // TESTED
        {
            try
            {
                TCCP_STATE oldState = m_state;

                m_state = newState;

                // Pending replies are cleared on every real state change, so senders still waiting
                // simply time out. The packet queue is emptied only on a switch to DISCONNECTED.
                if (newState != oldState)
                {
                    // Manage disconnection
                    if (TCCP_STATE.DISCONNECTED == newState)
                    {
                        if (m_packetQueue != null)
                        {
                            m_packetQueue.Clear();
                        }
                    }

                    if (m_replyList != null)
                    {
                        lock (m_replyList)
                        {
                            m_replyList.Clear();
                        }
                    }
                }

                // Inform interface
                if (m_iTCCP != null)
                {
                    m_iTCCP.OnState(this, newState);
                }
            }
            catch (Exception e)
            {
                this.Error("525BB274-AA5F-4981-B0EC-061D13E78541", e);
            }
        }

        /// <summary>
        /// Make sure no threads are doing something in the background after
        /// deleting this object.
        /// </summary>
        ~TCCP()
        {
            // This queues an asynchronous stop and does not wait for it, so the log file may be
            // closed before that stop runs.
            Stop();
            if (null != m_dataLoggingFile)
            {
                try
                {
                    m_dataLoggingFile.Close();
                }
                catch
                {
                }
                ;
                m_dataLoggingFile = null;
            }
        }

        #endregion

        #region Public Methodes

        /// <summary>
        /// The interface of ITCCP is used to define the callback methods for the
        /// events if the device is called by the other party.
        /// </summary>
        /// <param name="iTCCP"></param>
        public void SetInterface(ITCCP iTCCP) // TESTED
        {
            m_iTCCP = iTCCP;
        }

        /// <summary>
        /// Sets the filename for the logging file.
        /// </summary>
        /// <param name="dataLoggingFile">Name of the log file.</param>
        public void EnableDataLogging(string dataLoggingFile) // TESTED
        {
            try
            {
                // close file
                if (null != m_dataLoggingFile)
                {
                    try
                    {
                        m_dataLoggingFile.Close();
                    }
                    catch
                    {
                    }
                    ;
                    m_dataLoggingFile = null;
                }
                // not a file? then filename==null is allowed to close logging file
                if (null != dataLoggingFile)
                {
                    // create sub dir if necessary
                    string pathname = System.IO.Path.GetDirectoryName(dataLoggingFile);
                    // The directory is created only when the path has a directory part, so a bare
                    // file name is written to the current directory.
                    if (!String.IsNullOrEmpty(pathname) && !System.IO.Directory.Exists(pathname))
                        System.IO.Directory.CreateDirectory(pathname);
                    // open file
                    try
                    {
                        // If opening fails, logging stays off and the error is reported to the
                        // interface.
                        m_dataLoggingFile = new StreamWriter(dataLoggingFile);
                    }
                    catch (Exception e)
                    {
                        this.Error("E0C17B76-90D4-45D9-B90D-E0E95A31E3F9", e);
                    }
                    if (null != m_dataLoggingFile)
                    {
                        // AutoFlush makes every log line reach the file at once, so the log
                        // survives a crash.
                        m_dataLoggingFile.AutoFlush = true;
                    }
                }
            }
            catch (Exception e)
            {
                this.Error("82B8E5B8-AAA9-495D-AF8B-FC55508C93D6", e);
            }
        }

        public void LogData(string prefix, string data)
        {
            try
            {
                if (null == m_dataLoggingFile) return;
                DateTime dt = DateTime.Now;
                // The date parts are not zero-padded but the time parts are. For example, 2024-3-5
                // at 09:07:03.045 gives "2024/3/5-09:07:03.045".
                string logtext = String.Format(
                    "{0}/{1}/{2}-{3}:{4}:{5}.{6} {7} {8}\r\n",
                    dt.Year, dt.Month, dt.Day,
                    dt.Hour.ToString("00"), dt.Minute.ToString("00"), dt.Second.ToString("00"), dt.Millisecond.ToString("000"),
                    prefix, 
                    data);
                // Received and sent data are logged from different threads, so writes to the
                // shared writer are serialized.
                lock (m_dataLoggingFile)
                {
                    m_dataLoggingFile.Write(logtext);
                }
            }
            catch (Exception e)
            {
                this.Error("07D2FB2B-A22C-4981-858B-5DC669A061DA", e);
            }
        }

        /// <summary>
        /// Method to start the send and reveice queues. In addition with the
        /// parameter it will also start the connection supervision.
        /// </summary>
        /// <param name="b_connect"></param>
        public void Start(bool b_connect) // TESTED
        {
            // Restarting first stops any running threads without sending a disconnect, so Start
            // can be called again on a running instance.
            try
            {
                Stop(false);
                m_b_run = true;
                m_sleep.Reset();
                // Every Start restarts packet IDs at 1.
                m_sendID = 1;

                // Create queue for handling received packets
                m_packetQueue = new Queue();
                // The queue is filled by the ReceiveData caller and drained by ThreadQueue, hence
                // the synchronized wrapper.
                m_packetQueue = Queue.Synchronized(m_packetQueue);

                // Start queue (transmit and receiver) thread
                m_threadQueue = new Thread(new ThreadStart(ThreadQueue));
                m_threadQueue.Start();

                m_b_connect = b_connect;
                // In connect mode ThreadConnect starts ThreadAlive once connected. In passive mode
                // only ThreadAlive runs, and it sends lifechecks only after a peer has connected.
                if (m_b_connect)
                {
                    m_threadConnect = new Thread(new ThreadStart(ThreadConnect));
                    m_threadConnect.Start();
                }
                else
                {
                    m_threadAlive = new Thread(new ThreadStart(ThreadAlive));
                    m_threadAlive.Start();
                }
            }
            catch (Exception e)
            {
                Error("D5CFCEEA-45A7-477A-A3D0-E0388205389F", e);
            }
        }

        /// <summary>
        /// Start the queues without auto-connecting and live-checking.
        /// </summary>
        public void Start()
        {
            this.Start(false);
        }

        /// <summary>
        /// Stop the threads 
        /// </summary>
        /// <param name="thread">Thread object to stop</param>
        private void StopThread(Thread thread)
        {
            try
            {
                // The thread is joined for up to ten seconds first. Abort is used only if the
                // thread is still alive after that. The calling thread is never joined to itself.
                if (null != thread                              // Thread object is valid
                    && Thread.CurrentThread != thread           // Request comes not from the thread to stop
                    && thread.IsAlive                           // Thread is still alive
                    && false == thread.Join(10000)     // Let the thread finish properly !
                    && thread.IsAlive)                             // Can just happen if Join fails
                {
                    // Force aborting
                    Error("4728E90F-2BA0-4E64-A234-13A654ACE25A", "Could not join a TCCP thread by joining it. Aborting this thread.");
                    thread.Abort();                                 // This is the worst possible method; use only in last resort !!!
                }
            }
            catch (Exception e)
            {
                Error("9A936DDF-E71C-48F4-B500-E24A71F6BFC9", e);
            }
        }

        /// <summary>
        /// Method to stop the TCCP queues. At the same time the connecting and live-checking 
        /// of the other party will also be stopped.
        /// </summary>
        public void Stop() // TESTED
        {
            // Stopping runs on a pool thread, so a caller that is itself one of the TCCP threads
            // does not have to join itself. The caller returns before the threads have actually
            // stopped.
            ThreadPool.QueueUserWorkItem(AsynchronousStop, true);
        }

        public void AsynchronousStop(object sendStopPacketValue)
        {
            bool sendStopPacket = (bool)sendStopPacketValue;
            Stop(sendStopPacket);
        }

        /// <summary>
        /// Method to stop the TCCP queues. At the same time the connecting and live-checking 
        /// of the other party will also be stopped.
        /// </summary>
        /// <param name="b_sendStopPacket">If true, send the 'disconnect' packet; otherwise, don't send the 'disconnect'.</param>
        public void Stop(bool b_sendStopPacket) // TESTED
        {
            try
            {
                // A second Stop while stopped is a no-op. m_b_run is cleared before the disconnect
                // is sent, which makes ReceiveData drop incoming data from that point on.
                if (!m_b_run)
                {
                    return;
                }

                m_b_run = false;
                if (b_sendStopPacket)
                {
                    // Sent with no Reply, so it does not wait for the peer.
                    SendEnquery(TCCP_PACKET_TYPE_DISCONNECT, 5, null);
                }

                m_b_connect = false;
                SetState(TCCP_STATE.DISCONNECTED);

                // Stop all threads
                m_sleep.Set();

                StopThread(m_threadAlive);
                StopThread(m_threadConnect);

                // Stop queue thread
                m_eventPacket.Set();
                StopThread(m_threadQueue);
                if (null != m_packetQueue)
                {
                    m_packetQueue.Clear();
                }

                SetState(TCCP_STATE.IDLE);
            }
            catch (Exception e)
            {
                Error("6F22AF64-8E67-4F84-A7FC-01DDAB201398", e);
            }

            // The state is forced to IDLE even if something above threw, but without notifying the
            // interface.
            m_state = TCCP_STATE.IDLE;
        }

        /// <summary>
        /// Matches an incoming reply to the pending request with the same ID, copies the type,
        /// state, info and body into it, signals the waiting sender and removes the entry. A reply
        /// with no matching entry, for example one that arrives after a timeout or a state change
        /// cleared the list, is silently ignored and still returns true.
        /// </summary>
        private bool HandleReply(TCCPPacket packet)
        {
            Reply reply = null;
            try
            {
                reply = null;

                lock (m_replyList)
                {
                    foreach (Reply tempReply in m_replyList)
                    {
                        if (tempReply.ID == packet.Header.ID)
                        {
                            reply = tempReply;
                            break;
                        }
                    }
                    if (reply != null)
                    {
                        reply.ReplyType = packet.Header.Type;

                        // Parsing happens under the replyList lock because the single
                        // m_replyBodyParser is shared and Body is read back right after.
                        m_replyBodyParser.Parse(packet, reply);

                        reply.State = m_replyBodyParser.Body.GetAttributeValue("sta", null);
                        reply.Info = m_replyBodyParser.Body.GetAttributeValue("inf", null);
                        reply.Body = m_replyBodyParser.Body;

                        reply.Event.Set();

                        // Remove reply because it is not needed anymore
                        m_replyList.Remove(reply);
                    }
                }
                return (true);
            }
            catch (Exception e)
            {
                Error("A3479C83-E001-4A0A-8B16-E6ACCF57C05C", e);
            }
            return (false);
        }

        /// <summary>
        /// Dispatches a received request to the interface callbacks, reparsing the body with the
        /// shared packet parser. Only ThreadQueue calls this, so the parser is not used
        /// concurrently here. Requests of type call, event and set get no reply. Their callback
        /// result is only returned.
        /// </summary>
        private bool HandlePacket(TCCPPacket packet)
        {
            TCCPParamList  paramListOut = null;
            string packetName = "???";
            string state;
            string stateInfo;

            try
            {
                if (null == m_iTCCP)
                {
                    return (false);
                }

                m_packetBodyParser.Parse(packet, null);

                switch (packet.Header.Type)
                {
                    case TCCP_PACKET_TYPE_IDENTIFY:
                        {
                            TCCPIdentification idy = new TCCPIdentification(m_packetBodyParser.Body.GetElementValue("typ", null),
                                                                    m_packetBodyParser.Body.GetElementValue("nam", null),
                                                                    m_packetBodyParser.Body.GetElementValue("inf", null),
                                                                    m_packetBodyParser.Body.GetElementValue("vpr", null),
                                                                    m_packetBodyParser.Body.GetElementValue("vap", null),
                                                                    m_packetBodyParser.Body.GetElementValue("ver", null));

                            // The remote identity is stored as a separate copy, so later edits to
                            // idy made by the callback do not change it.
                            m_identificationRemote = new TCCPIdentification(idy.Type, idy.Name, idy.Info, idy.VPR, idy.VAP, idy.VER);

                            bool b_replyPositive = m_iTCCP.OnIdentify(this, idy,
                                out state, out stateInfo);
                            return (SendReply(b_replyPositive ? TCCP_PACKET_TYPE_REPLY_POS : TCCP_PACKET_TYPE_REPLY_NEG,
                                packet.Header, null, new TCCPParamList(
                                "typ", idy.Type,
                                "nam", idy.Name,
                                "inf", idy.Info,
                                "vpr", idy.VPR,
                                "vap", idy.VAP,
                                "ver", idy.VER
                                ),
                                null, state, stateInfo));
                        }
                    case TCCP_PACKET_TYPE_HELP:
                        {
                            string help;
                            bool b_replyPositive = m_iTCCP.OnHelp(this,
                                out help, out state, out stateInfo);
                            return (SendReply(b_replyPositive ? TCCP_PACKET_TYPE_REPLY_POS : TCCP_PACKET_TYPE_REPLY_NEG,
                                packet.Header, null, new TCCPParamList(
                                "txt", help),
                                null, state, stateInfo));
                        }
                    case TCCP_PACKET_TYPE_CONNECT:
                        {
                            TCCPIdentification idy = new TCCPIdentification(m_packetBodyParser.Body.GetElementValue("typ", null),
                                                                    m_packetBodyParser.Body.GetElementValue("nam", null),
                                                                    m_packetBodyParser.Body.GetElementValue("inf", null),
                                                                    m_packetBodyParser.Body.GetElementValue("vpr", null),
                                                                    m_packetBodyParser.Body.GetElementValue("vap", null),
                                                                    m_packetBodyParser.Body.GetElementValue("ver", null));

                            m_identificationRemote = new TCCPIdentification(idy.Type, idy.Name, idy.Info, idy.VPR, idy.VAP, idy.VER);

                            // The connecting side learns the outcome only from the reply. The
                            // local state follows what the callback decided.
                            if (m_iTCCP.OnConnect(this, idy, out state, out stateInfo))
                            {
                                SendReply(TCCP_PACKET_TYPE_REPLY_POS, packet.Header, null, new TCCPParamList(
                                    "typ", idy.Type,
                                    "nam", idy.Name,
                                    "inf", idy.Info,
                                    "vpr", idy.VPR,
                                    "vap", idy.VAP,
                                    "ver", idy.VER
                                    ),
                                    null, "0", "Properly connected");
                                SetState(TCCP_STATE.CONNECTED);
                            }
                            else
                            {
                                SendReply(TCCP_PACKET_TYPE_REPLY_NEG, packet.Header, null, new TCCPParamList(
                                    "typ", idy.Type,
                                    "nam", idy.Name,
                                    "inf", idy.Info,
                                    "vpr", idy.VPR,
                                    "vap", idy.VAP,
                                    "ver", idy.VER
                                    ),
                                    null, "-1", "Error while connecting");
                                SetState(TCCP_STATE.DISCONNECTED);
                            }
                            return (true);
                        }
                    case TCCP_PACKET_TYPE_DISCONNECT:
                        {
                            // No reply is sent, so a disconnect is not acknowledged.
                            SetState(TCCP_STATE.DISCONNECTED);
                            return (true);
                        }
                    case TCCP_PACKET_TYPE_CALL:
                    case TCCP_PACKET_TYPE_FUNCTION:
                    case TCCP_PACKET_TYPE_PROCESS:
                    case TCCP_PACKET_TYPE_EVENT:
                    case TCCP_PACKET_TYPE_SET:
                    case TCCP_PACKET_TYPE_GET:
                        packetName = m_packetBodyParser.Body.GetAttributeValue("nam", null);

                        switch (packet.Header.Type)
                        {
                            case TCCP_PACKET_TYPE_CALL:
                                {
                                    {
                                        bool b_replyPositive = m_iTCCP.OnCall(this, packetName, m_packetBodyParser.Body.Parameters);
                                        return (b_replyPositive);
                                    }
                                }
                            case TCCP_PACKET_TYPE_FUNCTION:
                                {
                                    bool b_replyPositive = m_iTCCP.OnFunction(this, packetName, m_packetBodyParser.Body.Parameters,
                                          out paramListOut, out state, out stateInfo);
                                    return (SendReply(b_replyPositive ? TCCP_PACKET_TYPE_REPLY_POS : TCCP_PACKET_TYPE_REPLY_NEG,
                                        packet.Header, new TCCPParamList(
                                            "nam", packetName),
                                            null, paramListOut, state, stateInfo));
                                }
                            case TCCP_PACKET_TYPE_PROCESS:
                                {
                                    bool b_replyPositive = m_iTCCP.OnProcess(this, packetName, m_packetBodyParser.Body.Parameters,
                                          out paramListOut, out state, out stateInfo);
                                    return (SendReply(b_replyPositive ? TCCP_PACKET_TYPE_REPLY_POS : TCCP_PACKET_TYPE_REPLY_NEG,
                                        packet.Header, new TCCPParamList(
                                            "nam", packetName),
                                            null, paramListOut, state, stateInfo));
                                }
                            case TCCP_PACKET_TYPE_EVENT:
                                {
                                    {
                                        bool b_replyPositive = m_iTCCP.OnEvent(this, packetName, m_packetBodyParser.Body.Parameters);
                                        return (b_replyPositive);
                                    }
                                }
                            case TCCP_PACKET_TYPE_SET:
                                {
                                    bool b_replyPositive = m_iTCCP.OnSet(this, packetName, m_packetBodyParser.Body.Parameters);
                                    return (b_replyPositive);
                                }
                            case TCCP_PACKET_TYPE_GET:
                                {
                                    bool b_replyPositive = m_iTCCP.OnGet(this, packetName, m_packetBodyParser.Body.Parameters,
                                         out paramListOut, out state, out stateInfo);
                                    return (SendReply(b_replyPositive ? TCCP_PACKET_TYPE_REPLY_POS : TCCP_PACKET_TYPE_REPLY_NEG,
                                        packet.Header, new TCCPParamList(
                                            "nam", packetName),
                                            null, paramListOut, state, stateInfo));
                                }
                        }
                        // Reached only if the nested switch has no case for the type. The outer
                        // case list makes that impossible as it stands.
                        break;
                    case TCCP_PACKET_TYPE_MESSAGE:
                        {
                            return (m_iTCCP.OnMessage(this,
                                m_packetBodyParser.Body.GetElementValue("txt", null)));
                        }
                    case TCCP_PACKET_TYPE_DATA:
                        {
                            // Data packets are accepted but not handled.
                            return (false);
                        }
                    case TCCP_PACKET_TYPE_LIFECHECK:
                        {
                            return (this.SendReply(TCCP_PACKET_TYPE_REPLY_POS, packet.Header, "0", "I'm still alive ..."));
                        }
                }
            }
            catch (Exception e)
            {
                if (packet != null)
                {
                    string validText = (packet.IsValid ? "valid" : "invalid");
                    this.Error("D73BF9D6-C93B-47AE-A0E2-B1EEB0955B81", "Packet is " + validText + ". [" + packet.ToString() + "]", e);
                }
                else
                {
                    this.Error("F0F5221C-54E5-487C-99A8-5CEC2B43C4FB", e);
                }
            }
            return (false);
        }

        /// <summary>
        /// Drains everything queued so far. The run flag is checked before each packet, so Stop
        /// leaves the rest unhandled, and Stop then clears it.
        /// </summary>
        private void LoopOverQueue()
        {
            try
            {
                while (m_packetQueue.Count > 0)
                {
                    if (!m_b_run)
                    {
                        return;
                    }
                    TCCPPacket packet = (TCCPPacket)m_packetQueue.Dequeue();
                    if (packet != null)
                    {
                        HandlePacket(packet);
                    }
                }
            }
            catch (Exception e)
            {
                Error("A622C2A3-FB1A-4625-B530-D2086B3FCDD0", e);
            }
        }

        private void ThreadQueue() // TESTED
        {
            try
            {
                while (m_b_run)
                {
                    // The wait is bounded by one second so the loop re-checks m_b_run even without
                    // a signal. The event is reset before draining, so a packet queued during the
                    // drain either gets picked up by this drain or sets the event again.
                    if (m_eventPacket.WaitOne(1000, true))
                    {
                        m_eventPacket.Reset();

                        if (m_b_run)
                        {
                            this.LoopOverQueue();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Error("D3A9F184-73A5-44DA-BF10-FAD451182B82", e);
            }
        }

        /// <summary>
        /// Create a GUID from a string. Backward compatible (old .NET framework provides no 'Parse').
        /// </summary>
        /// <param name="GUID">string formated GUID.</param>
        /// <returns></returns>
        private Guid CreateGUID(string GUID)
        {
            try
            {
                // An unparseable string yields Guid.Empty instead of an exception, so error
                // reporting cannot itself throw on a bad identifier.
                return new Guid(GUID);
            }
            catch { }
            return (Guid.Empty);
        }

        private void Error(string GUID, string error, Exception exc) // TESTED
        {
            if (m_iTCCP != null)
            {
                m_iTCCP.OnError(this, CreateGUID(GUID), error, exc);
            }
        }

        private void Error(string GUID, Exception exc) // TESTED
        {
            Error(GUID, "No error details", exc);
        }

        private void Error(string GUID, string error) // TESTED
        {
            if (m_iTCCP != null)
            {
                m_iTCCP.OnError(this, CreateGUID(GUID), error);
            }
        }

        /// <summary>
        /// Insert here the data received by the device.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool ReceiveData(string data) // TESTED
        {
            try
            {
                if (!m_b_run)
                {
                    return (false);
                }

                LogData("<", data);

                // Reset lifecheck counter (we're obviously still alive...)
                m_liveChecks = 0;

                int i_open, i_close;

                // Append data to disassemble package. If no package is currently assembled
                // set position to first STX
                if (m_packetString != null)
                {
                    // A partial packet is buffered, so the chunk continues it from its first
                    // character. The -1 becomes 0 after the increment below.
                    i_open = -1;
                }
                else
                {
                    i_open = data.IndexOf(STX);

                    // Not part of package or beginning of a package?
                    if (i_open < 0)
                    {
                        return (true);
                    }
                }

                i_open++; // step to first char after STX

                // Framing loop: each pass takes the text between the current start and the next
                // ETX as one packet body, prefixed by any partial text buffered from earlier
                // calls. A chunk like "\x02A\x03\x02B" yields packet "A" now and buffers "B" until
                // a later call brings its ETX.
                while (i_open >= 0)
                {
                    // Keep position of last
                    i_close = data.IndexOf(ETX, i_open);
                    int i_openNext = data.IndexOf(STX, i_open);

                    // A second STX before the ETX means the text buffered so far is dropped and
                    // framing restarts after the later STX. An STX with no ETX after it gives
                    // i_close of -1, so the check is false and the partial text is kept for the
                    // next call.
                    if (i_openNext < i_close && i_openNext >= 0)
                    {
                        // Oops, packet is corrupt (or correctly, multiple packets at a time). Drop current and use the new one.
                        m_packetString = null;
                        i_open = i_openNext;
                        i_open++;

                        Error("688268B1-1D14-4B10-9A40-17452E0B881F", "Multiple STX's in front of one ETX [" + data + "]");
                    };

                    // Not the end of a package yet?
                    if (i_close < 0)
                    {
                        // No ETX in this chunk yet, so the rest of it is kept in m_packetString
                        // and joined with the text of the next ReceiveData call.
                        m_packetString += data.Substring(i_open);
                        return (true);
                    }

                    string packetString = m_packetString + data.Substring(i_open, i_close - i_open);

                    // Add analyse packet to queue
                    TCCPPacket packet = new TCCPPacket(packetString, ProtocolID);

                    if (packet.IsValid)
                    {
                        // Replies are matched at once on the receiving thread, so a sender blocked
                        // in SendData wakes without waiting for the queue thread. Requests go
                        // through the queue so that the interface callbacks run on ThreadQueue.
                        if (packet.Header.IsReply)
                        {
                            HandleReply(packet);
                        }
                        else
                        {
                            m_packetQueue.Enqueue(packet);
                            m_eventPacket.Set();
                        };
                    }
                    else
                    {
                        // An invalid packet returns straight away, so any packets later in the
                        // same chunk are skipped. m_packetString also keeps its old content until
                        // a later packet completes or is dropped.
                        Error("0320D146-0684-4C8C-BA4B-5D1AE7851412", "Invalid packet [" + packetString + "]");
                        return (true);
                    };

                    m_packetString = null;

                    // Move start and end position to just behind the last ETX
                    i_open = data.IndexOf(STX, i_close);

                    // When STX is found, i_open steps past it. Because the search began at the ETX
                    // position, the result is never 0, so the "> 0" test covers every match.
                    if (i_open > 0)
                    {
                        i_open = i_open + 1;
                    }
                }
                return (true);
            }
            catch (Exception e)
            {
                Error("5A5A7426-66E3-4333-9EA5-FB101D4C6482", "Receiving data [" + data + "]", e);
            }

            return (false);
        }

        /// <summary>
        /// Starts an identify call. If the other party support TCCP it will respond with
        /// the own identification. This is used for scanning a network on which devices are
        /// connected. After the communication please do not forget to use the Stop method.
        /// </summary>
        /// <param name="idy">Identification of the other party.</param>
        /// <param name="state">Error code while starting identification.</param>
        /// <param name="stateInfo">Verbose error message.</param>
        /// <returns></returns>
        public bool SendIDY(
            out TCCPIdentification idy,
            out string state,
            out string stateInfo) // TESTED
        {
            // ID 0 here is a placeholder. SendData overwrites it with the assigned packet ID
            // before registering the reply.
            Reply reply = new Reply(0, TCCP_PACKET_TYPE_REPLY_POS, TCCP_PACKET_TYPE_IDENTIFY);
            state = "-1";
            stateInfo = null;
            idy = new TCCPIdentification(null, null, null, null, null, null);

            try
            {
                if (!SendEnquery(TCCP_PACKET_TYPE_IDENTIFY, 0, null, new TCCPParamList(
                    "typ", m_identification.Type,
                    "nam", m_identification.Name,
                    "inf", m_identification.Info,
                    "vpr", m_identification.VPR,
                    "vap", m_identification.VAP,
                    "ver", m_identification.VER
                    ),
                    null, reply))
                {
                    return false;
                }

                // Read only after a positive or ongoing reply, when HandleReply has filled in
                // Body.
                idy.Type = reply.Body.GetElementValue("typ", null);
                idy.Name = reply.Body.GetElementValue("nam", null);
                idy.Info = reply.Body.GetElementValue("inf", null);
                idy.VPR = reply.Body.GetElementValue("vpr", null);
                idy.VAP = reply.Body.GetElementValue("vap", null);
                idy.VER = reply.Body.GetElementValue("ver", null);

                state = reply.State;
                stateInfo = reply.Info;

                return (true);
            }
            catch (Exception e)
            {
                Error("8FB66201-E81B-44A2-8CA2-E59F69CD04E7", e);
            }
            return (false);
        }

        /// <summary>
        /// Starts a help call and stores the help in the help parameter. Normally after a
        /// scanning the help method will be called to get a short information about
        /// the functionality of the scanned device.
        /// </summary>
        /// <param name="help">Help message.</param>
        /// <param name="state">Error code while retrieving the help.</param>
        /// <param name="stateInfo">Verbose error message.</param>
        /// <returns></returns>
        public bool SendHLP(
            out string help,
            out string state,
            out string stateInfo) // TESTED
        {
            Reply reply = new Reply(0, TCCP_PACKET_TYPE_REPLY_POS, TCCP_PACKET_TYPE_HELP);
            state = "-1";
            stateInfo = null;
            help = "Error while retrieving help";

            try
            {
                if (!SendEnquery(TCCP_PACKET_TYPE_HELP, 0, reply))
                {
                    return false;
                }

                help = reply.Body.GetElementValue("txt", null);
                state = reply.State;
                stateInfo = reply.Info;

                return (true);
            }
            catch (Exception e)
            {
                Error("7E8C4B9C-C5F6-4A17-A1D7-7E15FB04ECA3", e);
            }
            return (false);
        }

        /// <summary>
        /// Tries to connect to the other party until the connection is established,
        /// then starts the live checking.
        /// </summary>
        private void ThreadConnect()
        {
            try
            {
                SetState(TCCP_STATE.TRYING2CONNECT);

                Reply reply = new Reply(0, TCCP_PACKET_TYPE_REPLY_POS, TCCP_PACKET_TYPE_CONNECT);
                // The loop retries every five seconds until it connects or Stop wakes the sleep. A
                // positive reply alone marks this side as connected.
                while (m_b_run && !this.IsConnected)
                {
                    // Safety check for dispatching
                    if (this.SendEnquery(TCCP_PACKET_TYPE_CONNECT, 4, null, new TCCPParamList(
                        "typ", m_identification.Type,
                        "nam", m_identification.Name,
                        "inf", m_identification.Info,
                        "vpr", m_identification.VPR,
                        "vap", m_identification.VAP,
                        "ver", m_identification.VER
                        ),
                        null, reply))
                    {
                        SetState(TCCP_STATE.CONNECTED);
                    }
                    else
                    {
                        m_sleep.WaitOne(5000, true);
                    }
                }

                // ThreadAlive is started only after a successful connect. When ThreadAlive later
                // finds the link lost, it starts a new ThreadConnect and exits, so exactly one of
                // the two runs at a time.
                if (m_b_run && this.IsConnected)
                {
                    // Start live checking, no such thread is alive
                    m_threadAlive = new Thread(new ThreadStart(ThreadAlive));
                    m_threadAlive.Start();
                }
            }
            catch (Exception e)
            {
                Error("D39DB6F4-6935-4371-9F1B-7B06025DF492", e);
            }
        }

        private int m_liveChecks = 0;

        private void ThreadAlive() // TESTED
        {
            try
            {
                Reply reply = new Reply(0, TCCP_PACKET_TYPE_REPLY_POS, TCCP_PACKET_TYPE_LIFECHECK);
                while (m_b_run)
                {
                    m_sleep.WaitOne(LiveCheckInterval * 1000, true);
                    if (m_b_run)
                    {
                        // The counter goes up on every interval and is reset by a lifecheck answer
                        // or by any received data. With the defaults of 15 seconds and 5 misses, a
                        // peer silent for about 75 seconds is declared disconnected.
                        m_liveChecks++;

                        if (this.IsConnected)
                        {
                            // Safety check for dispatching
                            if (SendEnquery(TCCP_PACKET_TYPE_LIFECHECK, 3, reply))
                            {
                                m_liveChecks = 0;
                            }
                        }
                        else if (m_b_connect)
                        {
                            m_threadConnect = new Thread(new ThreadStart(ThreadConnect));
                            m_threadConnect.Start();
                            return;
                        }

                        // In passive mode the counter keeps growing while disconnected, and
                        // SetState(DISCONNECTED) with its OnState call repeats on every later
                        // interval.
                        if (m_liveChecks >= m_liveCheckCount)
                        {
                            SetState(TCCP_STATE.DISCONNECTED);

                            if (m_b_connect)
                            {
                                m_threadConnect = new Thread(new ThreadStart(ThreadConnect));
                                m_threadConnect.Start();
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Error("4E2D39C8-6AC7-4F7C-9B99-AB2824E92A85", e);
            }
        }

        /// <summary>
        /// To call a function. Sends the function name and a parameter list which is
        /// transfered to the other party.
        /// </summary>
        /// <param name="name">Name of the function.</param>
        /// <param name="qos">Quality of service value. 0 to 5 defines the priority.</param>
        /// <param name="paramList">Parameter list send with the request.</param>
        /// <returns></returns>
        public bool SendCAL(
            string name, 
            int qos, 
            TCCPParamList paramList) // TESTED
        {
            try
            {
                return SendEnquery(TCCP_PACKET_TYPE_CALL, qos,
                    new TCCPParamList("nam", name), null,
                    paramList, null);
            }
            catch (Exception e)
            {
                this.Error("033BB9B1-0205-4420-A6F5-DC207CA31DF6", e);
            }
            return (false);
        }

        /// <summary>
        /// To call a function. Sends the function name and a parameter list which is
        /// transfered to the other party. The reply of the other party will be directly
        /// scanned for the reply state and the reply parameter list.
        /// </summary>
        /// <param name="name">Name of the function.</param>
        /// <param name="qos">Quality of service value. 0 to 5 defines the priority.</param>
        /// <param name="paramListIn">Parameter list send with the request.</param>
        /// <param name="paramListOut">Parameter list send as reply of the function call.</param>
        /// <param name="state">The call was successful if not 0.</param>
        /// <param name="stateInfo">If 0 an error occured during the call of the function.</param>
        /// <returns></returns>
        public bool SendFNC(
            string name,
            int qos,
            TCCPParamList paramListIn,
            out TCCPParamList paramListOut,
            out string state,
            out string stateInfo) // TESTED
        {
            Reply reply = new Reply(0, TCCP_PACKET_TYPE_REPLY_POS, TCCP_PACKET_TYPE_FUNCTION);

            state = "-1";
            stateInfo = null;
            paramListOut = null;

            try
            {
                if (!SendEnquery(TCCP_PACKET_TYPE_FUNCTION, qos,
                       new TCCPParamList("nam", name), null,
                       paramListIn, reply))
                {
                    return false;
                }

                state = reply.State;
                stateInfo = reply.Info;
                paramListOut = reply.Body.Parameters;

                return (true);
            }
            catch (Exception e)
            {
                Error("172371E5-E2D5-4E52-B22D-AB6F7321BFB0", e);
            }
            return (false);
        }

        /// <summary>
        /// To call a process. Sends the process name and a parameter list which is
        /// transfered to the other party. The reply of the other party will be directly
        /// scanned for the reply state and the reply parameter list.
        /// </summary>
        /// <param name="name">Name of the process.</param>
        /// <param name="qos">Quality of service value. 0 to 5 defines the priority.</param>
        /// <param name="paramListIn">Parameter list send with the request.</param>
        /// <param name="paramListOut">Parameter list send as reply of the process call.</param>
        /// <param name="state">The call was successful if not 0.</param>
        /// <param name="stateInfo">If 0 an error occured during the call of the process.</param>
        /// <returns></returns>
        public bool SendPRO(
            string name,
            int qos,
            TCCPParamList paramListIn,
            out TCCPParamList paramListOut,
            out string state,
            out string stateInfo) // TESTED
        {
            Reply reply = new Reply(0, TCCP_PACKET_TYPE_REPLY_POS, TCCP_PACKET_TYPE_PROCESS);

            state = "-1";
            stateInfo = null;
            paramListOut = null;
            try
            {
                if (!SendEnquery(TCCP_PACKET_TYPE_PROCESS, qos,
                       new TCCPParamList("nam", name), null,
                       paramListIn, reply))
                {
                    return false;
                }

                state = reply.State;
                stateInfo = reply.Info;
                paramListOut = reply.Body.Parameters;

                return (true);
            }
            catch (Exception e)
            {
                Error("1EE20EAE-59E1-4756-9703-E7E6E0C407F7", e);
            }
            return (false);
        }

        /// <summary>
        /// Set the defined property in the other party. The property is unknown to TCCP
        /// and is sent in a neutral manner. The reply can either be positive / negative / ongoing.
        /// </summary>
        /// <param name="name">Name of the property.</param>
        /// <param name="qos">Quality of service value. 0 to 5 defines the priority.</param>
        /// <param name="propertyList">Property send to the other party.</param>
        /// <returns></returns>
        public bool SendSET(
            string name,
            int qos,
            TCCPParamList propertyList) // TESTED
        {
            try
            {
                if (!SendEnquery(TCCP_PACKET_TYPE_SET, qos,
                       new TCCPParamList("nam", name), null,
                       propertyList, null))
                {
                    return false;
                }
                return (true);
            }
            catch (Exception e)
            {
                this.Error("80656FEA-9F46-4ABE-92B7-C4D71E720841", e);
            }
            return (false);
        }

        /// <summary>
        /// Gets the value of the defined property in the other party. In addition with the
        /// property name also extra information can be sent. The reply can either be positive
        /// / negative / ongoing the content of the reply is stored in the propertyListOut.
        /// </summary>
        /// <param name="name">Name of the property.</param>
        /// <param name="qos">Quality of service value. 0 to 5 defines the priority.</param>
        /// <param name="propertyListIn">Property send to the other party.</param>
        /// <param name="propertyListOut">Property received from the other party as reply.</param>
        /// <param name="state">The call was successful if not 0.</param>
        /// <param name="stateInfo">If 0 an error occured during the retrival of the function.</param>
        /// <returns></returns>
        public bool SendGET(
            string name,
            int qos,
            TCCPParamList propertyListIn,
            out TCCPParamList propertyListOut,
            out string state,
            out string stateInfo) // TESTED
        {
            Reply reply = new Reply(0, TCCP_PACKET_TYPE_REPLY_POS, TCCP_PACKET_TYPE_GET);

            state = "-1";
            stateInfo = null;
            propertyListOut = null;
            try
            {
                if (!SendEnquery(TCCP_PACKET_TYPE_GET, qos,
                       new TCCPParamList("nam", name), null,
                       propertyListIn, reply))
                {
                    return false;
                }

                state = reply.State;
                stateInfo = reply.Info;
                propertyListOut = reply.Body.Parameters;

                return (true);
            }
            catch (Exception e)
            {
                Error("0FB1F031-B064-4C35-9607-355747F60834", e);
            }
            return (false);
        }

        /// <summary>
        /// Notify the other party of an event. 
        /// </summary>
        /// <param name="name">Name of the event.</param>
        /// <param name="qos">Quality of service value. 0 to 5 defines the priority.</param>
        /// <param name="paramList">Parameter list which informs additionally about the event.</param>
        /// <returns></returns>
        public bool SendEVT(
            string name,
            int qos,
            TCCPParamList paramList) // TESTED
        {
            try
            {
                return SendEnquery(TCCP_PACKET_TYPE_EVENT, qos,
                       new TCCPParamList("nam", name), null,
                        paramList, null);
            }
            catch (Exception e)
            {
                Error("C70E87BB-535B-4737-B6BD-06DD898A35C8", e);
            }
            return (false);
        }

        /// <summary>
        /// Sends a message to the other party that a specific situation or status
        /// has been occured. The message is NOT well defined and can be used to talk with
        /// the users.
        /// </summary>
        /// <param name="message">Text message to the other party.</param>
        /// <param name="qos">Quality of service value. 0 to 5 defines the priority.</param>
        /// <returns></returns>
        public bool SendMSG(
            string message,
            int qos) // TESTED
        {
            try
            {
                return SendEnquery(TCCP_PACKET_TYPE_MESSAGE, qos, null, 
                       new TCCPParamList("txt", message), null, null);
            }
            catch (Exception e)
            {
                Error("2C61CA98-EAF0-4DE8-9D8A-8553B3A2EC9E", e);
            }
            return (false);
        }

        #endregion

        #region Private Methodes

        /// <summary>
        /// Send a reply to a received request. The necessary informations are inside the
        /// status and info parameter. The reply corresponds to a received packet whose
        /// attribut[ID] was stored in the TCCPPacketHeader variable.
        /// </summary>
        /// <param name="replyType"></param>
        /// <param name="hdr"></param>
        /// <param name="state"></param>
        /// <param name="stateInfo"></param>
        /// <returns></returns>
        private bool SendReply(string replyType, TCCPPacketHeader hdr, string state, string stateInfo) // TESTED
        {
            try
            {
                // The result of the inner send is discarded, and this always returns false.
                // HandlePacket therefore reports false for lifecheck handling.
                this.SendReply(replyType, hdr, null, null, null, state, stateInfo);
            }
            catch (Exception e)
            {
                Error("523F34F5-8C13-49F5-80DE-E3BDB4F7E00B", e);
            }

            return (false);
        }

        /// <summary>
        /// Send a reply to a received request. The necessary informations are inside the
        /// status and info parameter. The reply corresponds to a received packet whose
        /// attribut[ID] was stored in the TCCPPacketHeader variable.
        /// </summary>
        /// <param name="replyType"></param>
        /// <param name="hdr"></param>
        /// <param name="attributeList"></param> 
        /// <param name="elementList"></param>
        /// <param name="paramList"></param>
        /// <param name="state"></param>
        /// <param name="stateInfo"></param>
        /// <returns></returns>
        private bool SendReply(string replyType, TCCPPacketHeader hdr, TCCPParamList attributeList, TCCPParamList elementList, TCCPParamList paramList, string state, string stateInfo) // TESTED
        {
            try
            {
                Reply reply = new Reply(hdr.ID, replyType, hdr.Type);
                reply.State = state;
                reply.Info = stateInfo;
                this.SendData(hdr, attributeList, elementList, paramList, reply);
            }
            catch (Exception e)
            {
                Error("A5361E0E-9A9E-4287-8A53-9FD8E3449572", e);
            }
            // This always returns false whether or not the send succeeded, so callers returning
            // this value, such as HandlePacket for a function, process, get, identify or help
            // request, report false.
            return (false);
        }

        private bool SendEnquery(string packetType, int qos, Reply reply) // TESTED
        {
            try
            {
                return SendData(new TCCPPacketHeader(packetType, -1, this.BodyType, qos), null, null, null,
                                reply);
            }
            catch (Exception e)
            {
                Error("25338833-CC81-4D3C-9112-B443B0558411", e);
            }
            return (false);
        }

        private bool SendEnquery(string packetType, int qos, TCCPParamList attributeList, TCCPParamList elementList, TCCPParamList paramList, Reply reply) // TESTED
        {
            try
            {
                bool b_success = SendData(new TCCPPacketHeader(packetType, -1, this.BodyType, qos), attributeList, elementList, paramList,
                                reply);

                if ( b_success )
                {
                    if (null != reply)
                    {
                        // SendData already returns false for a negative reply. This check also
                        // covers a reply object whose type was left as REPLY_NEG.
                        if (TCCP_PACKET_TYPE_REPLY_NEG == reply.ReplyType)
                        {
                            return false;
                        }
                    }
                    return (true);
                }
            }
            catch (Exception e)
            {
                Error("9391CCB9-040C-4495-AB81-B43E8176DFA0", e);
            }
            return (false);
        }

        private string XmlAlikeEscape(string s)
        {
            try
            {
                // The value is returned unchanged.
                return (s);
            }
            catch (Exception e)
            {
                Error("5327CF15-F215-4383-A7C2-AC55CA92CAB8", e);
            }
            return (null);
        }

        private string XmlAlikeSerializeParamList(TCCPParamList paramList)
        {
            string s = null;

            try
            {
                if (paramList != null)
                {
                    int n = 0;
                    foreach (TCCPParam param in paramList)
                    {
                        // Values are joined as "name=value" pairs separated by ";" with no
                        // escaping, so a ";" or "=" inside a value becomes part of the text
                        // unchanged. An empty or null list gives null, which adds nothing when
                        // concatenated.
                        s = s + param.Name + "=" + param.Value;
                        n++;
                        if (n < paramList.Count)
                        {
                            s = s + ";";
                        }
                    }
                }
                return (s);
            }
            catch (Exception e)
            {
                Error("3656D2A2-602F-4223-BAB5-4025EE6D979D", e);
            }
            return (null);
        }

        private bool SendData(string data)
        {
            // Without a subscriber nothing is sent or logged, and the send counts as failed.
            if (null != OnSendData)
            {
                this.LogData(">", data);
                return this.OnSendData(this, new OnSendDataEventArgs(data));
            }
            else
                return false;
        }

        private bool SendData(
            TCCPPacketHeader hdr,
            TCCPParamList attributeList, TCCPParamList elementList, TCCPParamList paramList,
            Reply reply)
        {
            try
            {
                // A header with an ID of 0 or more is a reply to a received request and must come
                // with a Reply that carries the reply type, state and info. Enquiries always pass
                // -1 so that a fresh ID is assigned below.
                if (hdr.ID >= 0 && reply == null)
                {
                    return (false);
                }

                // With no interface set, nothing is sent at all and the call returns false.
                if (m_iTCCP != null)
                {
                    switch (this.ProtocolID)
                    {
                        case 1:
                            {
                                /*
                                   The current version is 01.

                                   (STX)01:PacketType PacketID(4) BodyType(2) QOS(1):(content)(ETX)

                                    PacketType           packet type or reply type
                                    PacketID             TCCP packet identifier
                                    BodyType             defines the payload format
                                    QOS                  quality of service value
                                    (content)            the content of the packet, XML or XML alike
                                 */

                                string s;
                                int id;
                                // The ID counter is shared by every sending thread (callers,
                                // ThreadConnect, ThreadAlive), so it is read and incremented under
                                // this lock. That keeps the IDs of requests still waiting for a
                                // reply distinct.
                                lock (this)
                                {
                                    s = STX.ToString();

                                    // Create new ID
                                    if (hdr.ID < 0)
                                    {
                                        id = m_sendID;
                                        m_sendID++;

                                        // IDs run from 1 to 9998 and then wrap, so they always fit
                                        // the four-digit field written with "0000". For example,
                                        // after 9998 is used the counter resets to 1.
                                        if (m_sendID >= 9999)
                                        {
                                            m_sendID = 1;
                                        }
                                    }
                                    else
                                    {
                                        id = hdr.ID;
                                    }
                                }

                                // Write packet type
                                if (hdr.ID >= 0)
                                {
                                    // Preliminary reply, normal reply or ongoing reply
                                    s = s + "01:" + reply.ReplyType;
                                }
                                else
                                {
                                    s = s + "01:" + hdr.Type;
                                }
                                // Header layout after "01:" and the three-letter type: a 4-digit
                                // ID, a 2-digit body type and one QOS character. For example,
                                // "get", ID 12, body type 0 and QOS 3 give "get0012003:". A QOS
                                // outside 0 to 9 would lengthen the field.
                                s = s + id.ToString("0000") + ((int)this.BodyType).ToString("00") + hdr.QOS.ToString("0") + ":";

                                switch (this.BodyType)
                                {
                                    case BODY_TYPE.XML:
                                        {
                                            using (StringWriter stringWriter = new StringWriter())
                                            {
                                                XmlWriterSettings settings = new XmlWriterSettings();
                                                settings.ConformanceLevel = ConformanceLevel.Fragment;
                                                using (XmlWriter writer = XmlWriter.Create(stringWriter, settings))
                                                {
                                                    // Write packet type
                                                    if (hdr.ID >= 0)
                                                    {
                                                        // Preliminary reply, normal reply or ongoing reply
                                                        writer.WriteStartElement(reply.ReplyType);
                                                        writer.WriteElementString("sta", reply.State);
                                                        writer.WriteElementString("inf", reply.Info);
                                                        writer.WriteStartElement(reply.PacketType);
                                                    }
                                                    else
                                                    {
                                                        writer.WriteStartElement(hdr.Type);
                                                    }

                                                    // Write attributes
                                                    if (attributeList != null)
                                                    {
                                                        foreach (TCCPParam param in attributeList)
                                                        {
                                                            writer.WriteAttributeString(param.Name, param.Value);
                                                        }
                                                    }

                                                    // Write elements
                                                    if (elementList != null)
                                                    {
                                                        foreach (TCCPParam param in elementList)
                                                        {
                                                            writer.WriteElementString(param.Name, param.Value);
                                                        }
                                                    }

                                                    // Write parameters
                                                    if (paramList != null)
                                                    {
                                                        foreach (TCCPParam param in paramList)
                                                        {
                                                            writer.WriteStartElement("par");
                                                            writer.WriteAttributeString("nam", param.Name);
                                                            // A null value is written as an empty string so that
                                                            // every "par" element still has content.
                                                            writer.WriteValue(param.Value != null ? param.Value : "");
                                                            writer.WriteEndElement();
                                                        }
                                                    }

                                                    writer.WriteEndElement();
                                                    if (hdr.ID >= 0)
                                                    {
                                                        writer.WriteEndElement();
                                                    }

                                                    writer.Flush();

                                                    s = s + stringWriter.ToString();

                                                    writer.Close();
                                                    stringWriter.Close();
                                                }
                                            }
                                            break;
                                        }
                                    case BODY_TYPE.XML_ALIKE:
                                        {
                                            // Write attributes
                                            if (hdr.ID >= 0)
                                            {
                                                // The separator is appended only when attributes
                                                // follow, so an empty or absent list does not leave
                                                // a trailing ";".
                                                s = s + "sta=" + this.XmlAlikeEscape(reply.State) + ";inf=" + this.XmlAlikeEscape(reply.Info) + (attributeList != null && attributeList.Count > 0 ? ";" : "");
                                            }
                                            s = s + this.XmlAlikeSerializeParamList(attributeList); // Write attributes
                                            s = s + ":";
                                            s = s + this.XmlAlikeSerializeParamList(elementList); // Write elements
                                            s = s + ":";
                                            s = s + this.XmlAlikeSerializeParamList(paramList); // Write parameters

                                            break;
                                        }
                                }

                                s = s + ETX.ToString();

                                // Replies and fire-and-forget enquiries are sent without waiting.
                                // Only an enquiry with a Reply object registers in m_replyList and
                                // blocks.
                                if (hdr.ID >= 0 || reply == null)
                                {
                                    return (SendData(s));
                                }
                                else
                                {
                                    // The Reply is registered under its ID before the data goes
                                    // out, so a fast answer that HandleReply processes on another
                                    // thread still finds its match.
                                    reply.ID = id;

                                    // The same Reply object is reused across loop iterations in
                                    // ThreadConnect and ThreadAlive, so the event is reset before
                                    // each send. Without the reset, an earlier signal would count
                                    // as an answer.
                                    reply.Event.Reset();
                                    lock (m_replyList)
                                    {
                                        m_replyList.Add(reply);
                                    }

                                    if (OnSendData != null)
                                    {
                                        if (SendData(s))
                                        {
                                            // The wait is bounded by ReplyInterval seconds (3 by
                                            // default). On timeout the entry stays in m_replyList,
                                            // and only a later matching reply or a state change
                                            // removes it.
                                            if (reply.Event.WaitOne(this.ReplyInterval * 1000, true))
                                            {
                                                switch (reply.ReplyType)
                                                {
                                                    case TCCP_PACKET_TYPE_REPLY_POS:
                                                        {
                                                            return (true);
                                                        }
                                                    case TCCP_PACKET_TYPE_REPLY_NEG:
                                                        {
                                                            return (false);
                                                        }
                                                    // An ongoing reply counts as success, the same as a
                                                    // positive reply.
                                                    case TCCP_PACKET_TYPE_REPLY_ONG:
                                                        {
                                                            return (true);
                                                        }
                                                    default:
                                                        break;
                                                }
                                            }
                                            return (false);
                                        }
                                    }
                                    return (false);
                                }
                            }
                        default: return (false);
                    }
                }
            }
            catch (Exception e)
            {
                Error("DDAAAEC8-EBC1-42F8-A7D3-3BECBEB0D0E4", e);
            }

            return (false);
        }

        #endregion

    } // end class TCCP

} // end namespace tccp
