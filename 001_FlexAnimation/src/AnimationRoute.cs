/*
 * Parses comma-separated per-segment lists into AnimationStep objects kept in order, then hands
 * them out one at a time through GetNextStep, with Rewind moving the cursor back to the first.
 * SplitList takes the list length from the first non-null list it sees and rejects any later list
 * of a different length.
 */
using System;
using System.Collections;

namespace FlexAnimation
{
	public class AnimationRoute : System.Collections.ArrayList
	{
		private int m_current;
		private int m_animationSteps;

		public int AnimationSteps
		{
			get { return m_animationSteps; }
			set { }
		}

		public AnimationRoute(string	steps,			//list of steps
							  string	interval,		//list of intervals (ms)
							  string	repeat,			//list of repeats
							  string[]	boundsEnd)		//list of "lists of final values"
		{
			try
			{
				m_animationSteps = -1;
				string[] l_steps = SplitList(steps, ref m_animationSteps);
				string[] l_interval = SplitList(interval, ref m_animationSteps);
				string[] l_repeat = SplitList(repeat, ref m_animationSteps);
				// A mismatched interval or repeat list leaves the route with no steps, which Start
				// reports as an error.
				if ((interval!=null && l_interval==null) || (repeat!=null && l_repeat==null))
					return;
				string[][] l_boundsEnd = new string[boundsEnd.Length][];
				int[] boundsEndIndex = new int[boundsEnd.Length];
				// Waypoint lists hold one more entry than there are segments because their first
				// element is the starting value, so the expected length is raised here and lowered
				// again after parsing.
				m_animationSteps++;
				for (int i=0;i<boundsEnd.Length;++i)
				{
					l_boundsEnd[i] = SplitList(boundsEnd[i], ref m_animationSteps);
					if (l_boundsEnd[i]==null) 
						return;
					boundsEndIndex[i] = int.Parse(l_boundsEnd[i][0]);
				}
				m_animationSteps--;
				int[] boundsBeginIndex = new int[boundsEnd.Length];
				if (m_animationSteps>0)
				{
					// Defaults used when the matching list is null: 10 frames, 1000 ms, repeat 0.
					int l_step = 10;
					int intervalMs = 1000;
					int repeatStep = 0;
					for (int i=0;i<m_animationSteps;++i)
					{
						if (steps!=null)
						{
							l_step = int.Parse(l_steps[i]);
						}
						if (interval!=null)
						{
							intervalMs = int.Parse(l_interval[i]);
						}
						if (repeat!=null)
						{
							repeatStep = int.Parse(l_repeat[i]);
						}
						for (int j=0;j<boundsEnd.Length;j++)
						{
							// Each segment runs from one waypoint to the next: waypoints 0,50,100
							// give segments 0 to 50 and 50 to 100.
							boundsBeginIndex[j] = boundsEndIndex[j];
							boundsEndIndex[j] = int.Parse(l_boundsEnd[j][i+1]);
						}
						AnimationStep step = new AnimationStep(boundsEnd.Length);
						step.Init(l_step, intervalMs, repeatStep, boundsBeginIndex, boundsEndIndex);
						Add(step);
					}
				}
				m_current = 0;
			}
			catch(System.Exception ex)
			{
				throw ex;
			}
		}

		public void Dispose()
		{
			foreach (AnimationStep step in this)
			{
				step.Dispose();
			}
		}

		public static string[] SplitList(string serialized, ref int animationSteps)
		{
			char[] delimiter = new char[]{','};
			try
			{
				if (null==serialized) 
					return null;
				string[] tmp = serialized.Split(delimiter);
				if (-1==animationSteps)
				{
					animationSteps = tmp.Length;
				}
				else
				{
					if (tmp.Length!=animationSteps)
						return null;
				}
				return tmp;
			}
			catch(System.Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Returns null once every step has been handed out; only Rewind moves the cursor back to
		/// the start.
		/// </summary>
		public AnimationStep GetNextStep()
		{
			try
			{
				if (this.Count>m_current)
				{
					AnimationStep retVal = (AnimationStep)this[m_current];
					m_current++;
					return retVal;
				}
				return null;
			}
			catch(System.Exception ex)
			{
				throw ex;
			}
		}

		public void Rewind()
		{
			try
			{
				m_current = 0;
			}
			catch(System.Exception ex)
			{
				throw ex;
			}
		}
	}
}
