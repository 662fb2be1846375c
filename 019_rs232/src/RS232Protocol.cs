using System;
using System.Threading;

// RS232Protocol: settings and state of a communication protocol over serial
// ports.
// - Set protocol for a specific device (Dalvator camera and ECHO)
//
//*******************************************************************************
//* RS232 INTERPRETING  PROTOCOLS
//* 
//* Dalvator protocol
//* Dalvator messages are concluded by the ETX character (default <CR>). A STX
//* character starts the message and the message is concluded with a crc value
//* on the telegram (between start and end characters but excluding them).
//* Optionally every message is acknowledged by an ACK or NACK.
//*
//* Echo protocol
//* At the other end of the serial port an echo device is attached
//* that retransmit everything back to its sender. The echo is checked
//* character per character.
//*
//* Terminator protocol
//* Messages are concluded by the ETX character.
//*******************************************************************************
namespace rs232
{
	// --------------------------------------------------------------------------
    public class RS232Protocol
	{
		//----------------------------- CONFIGURATION VARIABLES ---------------------
		private RS232_PROTOCOL_TYPE	m_type;                  // RS232-Dalvator or Echo protocol
		private String              m_format;                // param list (type specific)

		//----------------------------- DALVATOR PROTOCOL ----------------------------
		private byte			m_stx;                  // start condition byte
		private byte			m_etx;                  // end condition byte
		private bool			m_b_useACK;             // Ack/NACK is used
		private bool			m_b_wait4ACK;           // ACK required, so wait
		private byte			m_ack;                  // Ack byte
		private byte			m_nack;                 // negative Ack byte
		private ManualResetEvent	m_timeoutEvent;        // Used for message timeout handling
		private int				m_timeout;              // Time in ms to wait for timeout handling

		//----------------------------- ECHO PROTOCOL -------------------------------
		private byte			m_echo;                 // Buffer for current character in echo mode
		private bool			m_b_wait4Echo;          // Echo yet received

		public RS232_PROTOCOL_TYPE Type
		{
			set { m_type = value; }
			get { return m_type; }
		}

		public String Format
		{
			set { m_format = value; }
			get { return m_format; }
		}

		public byte STX
		{
			set { m_stx = value; }
			get { return m_stx; }
		}

		public byte ETX
		{
			set { m_etx = value; }
			get { return m_etx; }
		}

		public byte ACK
		{
			set { m_ack = value; }
			get { return m_ack; }
		}

		public byte NACK
		{
			set { m_nack = value; }
			get { return m_nack; }
		}

		public bool UseACK
		{
			get { return m_b_useACK; }
			set { m_b_useACK = value; }
		}

		public bool Wait4ACK
		{
			get { return m_b_wait4ACK; }
			set { m_b_wait4ACK = value; }
		}

		/// <summary>
		/// The setter ignores its value, so the event created in the constructor is used for the
		/// whole life of the object.
		/// </summary>
		public ManualResetEvent TimeoutEvent
		{
			get { return m_timeoutEvent; }
			set {}
		}

		public int Timeout
		{
			get { return m_timeout; }
			set { m_timeout = value; }
		}

		public byte Echo
		{
			get { return m_echo; }
			set { m_echo = value; }
		}

		public bool Wait4Echo
		{
			get { return m_b_wait4Echo; }
			set { m_b_wait4Echo = value; }
		}

        // --------------------------------------------------------------------------
        // Wait (at most 1 second) until the protocol is free, or set/reset the
        // free flag.
        public bool IsFree
        {
            get
            {
                return m_busyEvent.WaitOne(1000, false);
            }
            set
            {
                if (value)
                {
                    m_busyEvent.Set();
                }
                else
                {
                    m_busyEvent.Reset();
                }
            }
        }
	    //---------------------------- END: Variables -------------------------------

        //--------------------------------------------------------------------------
        // Constructor. Set default parameters.
        public RS232Protocol()
        {
		 	// Dalvator camera protocol
			m_timeout					= 1000;
			m_timeoutEvent				= new ManualResetEvent(false);
            // Starts signalled, so the protocol is free until something marks it busy.
            m_busyEvent                 = new ManualResetEvent(true);
            m_b_useACK                  = false;
            m_b_wait4ACK                = false;
			// These Dalvator defaults apply even for other protocol types. TERMINATOR mode replaces
			// only ETX.
			STX							= 0x25;
			ETX							= 0x0D;
			ACK							= 0x06;
			NACK						= 0x15;
        }

		//-------------------------- BUSY HANDLING ----------------------------------
		private ManualResetEvent m_busyEvent;

	}
}
