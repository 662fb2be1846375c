/*
 * Drives one segment of an animation: each Change call moves every held AnimationChange one frame
 * index further. When the index reaches Steps, the values are reset to their begin values, and the
 * step either reports completion or starts another pass.
 */
using System;

namespace FlexAnimation
{
	public class AnimationStep
	{
		private AnimationChange[] m_bounds;
		private int m_steps;
		private int m_interval;
		private int m_index;
		private int m_repeat;

		public AnimationChange[] Bounds
		{
			get { return m_bounds; }
			set {}
		}

		public int Steps
		{
			get { return m_steps; }
			set { m_steps = value; }
		}

		public int Interval
		{
			get { return m_interval; }
			set { m_interval = value; }
		}

		public int Index
		{
			get { return m_index; }
			set { m_index = value; }
		}

		public int Repeat
		{
			get { return m_repeat; }
			set { m_repeat = value; }
		}

		public AnimationStep(int cBounds)
		{
			m_bounds = new AnimationChange[cBounds];
			for (int i=0;i<cBounds;++i)
			{
				m_bounds[i] = new AnimationChange();
			}
			m_steps = 0;
			m_interval = 0;
			m_index = 0;
			m_repeat = 0;
		}

		public void Dispose()
		{
		}

		public void Init(int steps, int interval, int repeat, int[] boundsBegin, int[] boundsEnd)
		{
			m_steps = steps;
			m_interval = interval;
			m_index = 0;
			m_repeat = repeat;
			for (int i=0;i<m_bounds.Length;++i)
			{
				m_bounds[i].Init(boundsBegin[i], boundsEnd[i]);
			}
		}

		public bool Change()
		{
			if (m_bounds==null)
				return false;
			// Past the last frame: repeat 0 returns true (segment done), a positive repeat is
			// counted down and the segment replays, and a negative repeat replays without end.
			if (m_index>=m_steps)
			{
				for (int i=0;i<m_bounds.Length;++i)
				{
					m_bounds[i].Reset();
				}
				m_index=0;
				if (m_repeat==0)
					return true;
				else if (m_repeat>0)
					m_repeat--;
				else
					return false;
			}
			else
			{
				for (int i=0;i<m_bounds.Length;++i)
				{
					m_bounds[i].Change(m_index, m_steps);
				}
				// The index runs from 0 to Steps-1 here, so Current reaches at most
				// (Steps-1)/Steps of the distance; the caller sets End itself when the segment
				// completes.
				m_index++;
			}
			return false;
		}

		public void Finish()
		{
			for (int i=0;i<m_bounds.Length;++i)
			{
				m_bounds[i].Finish();
			}
			m_index=m_steps;
		}
	}
}
