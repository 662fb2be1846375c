using System;

// DataBuffer: a single buffer that holds (part of) a serial port receive
// message of a protocol specific size.
//*******************************************************************************

namespace rs232
{
	// ---------------------------------------------------------------------
	//  Create a single data buffer
	public class DataBuffer
	{
		//--------------------------------- Member variables --------------
		private uint m_size;      // Maximum size of the buffer
		private uint m_index;     // Current index in the buffer
		private byte[] m_buffer;  // The buffer with data
		private bool m_b_free;    // To indicate if the buffer is free for writing

		//.................... Constructor .........................
		public DataBuffer(uint size)
		{
			m_size = size;
			m_buffer = new byte[m_size];
			Clear();
		}

		//.................... Accessors .........................
		public uint Size
		{
			set {}
			get {return m_size;}
		}

		public uint Index
		{
			set {}
			get {return m_index;}
		}

		public byte[] Buffer
		{
			set {}
			get {return m_buffer;}
		}

		public bool IsFree
		{
			set {m_b_free = value;}
			get {return m_b_free;}
		}

		//.................... methods .........................
		//  Add a data set to the current bufferitem.
		//  If the data does not fit in the buffer, then information is lost.
		//
		//  Input
		//  - [in] data. A set of data (bytes) which is added to a bufferitem
		//  - [in] start. Start index in the data set.
		//  - [in] length. The number of bytes added in the bufferitem.
		//  - [in] b_last. Indicator to check if last byte of message.
		//
		//  Output
		//  - false if all bytes fit in the buffer else true
    public bool Add(byte[] data, uint start, uint length, bool b_last)
		{
			// message does not fit in the buffer => truncate
			bool ret = false;
			// The + 1 keeps one byte unused, so a chunk that would exactly fill the buffer is
			// still truncated. In that case length becomes m_size − m_index, which only fits when
			// m_index is below m_size.
			if (m_index + length + 1 > m_size)
			{
				length = m_size - m_index;
				ret    = true;
			}
		    
			for (uint i = start; i < start + length; i++)
			{
				m_buffer[m_index++] = data[i];
			}
			// A buffer becomes not-free only when last is true. This is how the buffer list can
			// tell complete messages from partial ones.
			m_b_free = !b_last;
			return ret;
		}

		//------------------------------------------------------
		//  Set the data buffer in cleared mode. Index is back to 0.
		public void Clear()
		{
			m_index  = 0;
			m_b_free = true;
		}

		//------------------------------------------------------
		//  Copy the current buffer item with buffered data to a new buffer.
		//  
		//  Return
		//  - cloned buffer with the valid data (size range 0..index).
		public DataBuffer Clone()
		{
			DataBuffer buffer = new DataBuffer(Size);
			// All Size bytes are copied, not just the bytes up to Index.
			for (int i = 0; (uint)i < Size; i++)
			{
				buffer.m_buffer[i]   = m_buffer[i];
			}
			buffer.m_index = m_index;

			return buffer;
		}

		//------------------------------------------------------
		//  Format a buffer to a string. 
		//  The buffer can be formatted either in ASCII or in HEX mode.
		//
		//  Input
		//  - [in] data. The input data
		//  - [in] start. Start index of the buffer range
		//  - [in] length. Number of chars to format
		//  - [in] b_hex. Hex or ASCII mode
		//
		//  Output
		//  - The formatted string
		public static String Format2String(byte[] data, uint start, uint length, bool b_hex)
		{
			// Returns null rather than an empty string when length is 0.
			String ret = null;
			if (b_hex)
			{
				for (uint i = start; i < start + length; i++)
				{
					ret += data[i].ToString("X2");
				}
			}
			else
			{
				for (uint i = start; i < start + length; i++)
				{
					ret += (char)data[i];
				}
			}

			return ret;
		}
	}
}
