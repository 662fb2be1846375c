/*
 * Holds one animated integer that moves in a straight line from a begin value to an end value,
 * with Current set from a frame index.
 */
namespace FlexAnimation
{
	public class AnimationChange
	{
		private int m_begin;
		private int m_current;
		private int m_end;
		
		public int Begin
		{
			get { return m_begin; }
			set { m_begin = value; }
		}

		public int Current
		{
			get { return m_current; }
			set { m_current = value; }
		}

		public int End
		{
			get { return m_end; }
			set { m_end = value; }
		}

		public AnimationChange()
		{
			m_begin=0;
			m_current=0;
			m_end=0;
		}

		public void Init(int begin, int end)
		{
			m_begin = begin;
			m_current = begin;
			m_end = end;
		}

		public void Change(int index, int steps)
		{
			steps = (steps==0)?(1):(steps);
			// Linear interpolation truncated toward zero, with a zero step count treated as 1:
			// begin 0, end 100, index 3 of 10 gives 0 + 300/10 = 30.
			m_current = m_begin + (int)(((m_end-m_begin)*index)/(float)steps);
		}

		public void Reset()
		{
			m_current = m_begin;
		}

		public void Finish()
		{
			m_current = m_end;
		}
	}
}
