/*
 * Keeps a ring of count equally sized DataBuffer slots, with read and write indices that wrap to
 * zero. Write fills the write slot and moves on only after b_lastWrite; Read returns the read slot
 * while it is not free, otherwise it steps forward once unless it has reached the write index.
 */
namespace rs232
{
	public class DataBufferList
	{
		private uint m_size;
		private uint m_count;

		private uint m_write;
		private uint m_read;

		DataBuffer[] m_list;

		public uint ReadIndex
		{
			get { return m_read; }
			set { }
		}

		public uint WriteIndex
		{
			get { return m_write; }
			set { }
		}

		public DataBufferList(uint count, uint size)
		{
			m_list = new DataBuffer[count];
			for (uint i = 0; i < count; i++)
			{
				m_list[i] = new DataBuffer(size);
			}
			m_count = count;
			m_size = size;

			m_read = 0;
			m_write = 0;
		}

		public DataBuffer Read()
		{
			if (!m_list[m_read].IsFree)
			{
				return m_list[m_read];
			}

			if (m_read == m_write)
			{
				return null;
			}

			++m_read;
			if (m_read >= m_count)
			{
				m_read = 0;
			}

			if (!m_list[m_read].IsFree)
			{
				return m_list[m_read];
			}

			return null;
		}

		public DataBuffer Write(byte[] data, uint start, uint length, bool b_lastWrite, out bool b_overflow, out bool b_overwrite)
		{
			if (m_list[m_write].IsFree)
			{
				b_overwrite = false;
				b_overflow = m_list[m_write].Add(data, start, length, b_lastWrite);

				if (b_lastWrite)
				{
					++m_write;
					if (m_write >= m_count)
					{
						m_write = 0;
					}
				}

				return m_list[m_write];
			}

			// A slot that is still in use is cleared and refilled in place, and the write index
			// does not advance.
			m_list[m_write].Clear();
			b_overwrite = true;
			b_overflow = m_list[m_write].Add(data, start, length, b_lastWrite);

			return m_list[m_write];
		}
	}
}
