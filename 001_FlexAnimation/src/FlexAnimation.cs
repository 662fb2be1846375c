/*
 * Runs a timed animation over a sequence of segments and reports each frame's values, plus start,
 * stop and error events, to an IFlexAnimationEvent listener. Start builds an AnimationRoute from
 * the caller's lists, sends the first segment's values and enables a Windows Forms timer. Each
 * tick locks the instance and calls HandleTick, which advances the current AnimationStep as many
 * frames as the elapsed time requires. It moves to the next segment when one completes and rewinds
 * the route while whole-route repeats remain. Stop only clears a flag, and the next tick then
 * discards the route.
 */
using System;

namespace FlexAnimation
{
	////////////////////////////////
	//UpdateTimer delegate callback
	//from any other thread:
	public delegate void UpdateTimerCallback(bool b_enabled);
	//ends here.
	/////////////////////////////////
	
	public enum ANIMATION_EVENT_TYPE
	{ 
		ERROR = 0,
		START,
		STOP
	};

	public interface IFlexAnimationEvent
	{
		void FlexAnimationSetBounds(FlexAnimation flexAnimation, object userData, AnimationChange[] change);
		void FlexAnimationEvent(FlexAnimation flexAnimation, object userData, ANIMATION_EVENT_TYPE type, string info);
	}

	public class FlexAnimation
	{
		private System.Windows.Forms.Control	m_control;
		private object							m_userData;
		private AnimationRoute					m_route;
		private AnimationStep					m_step;
		private System.Windows.Forms.Timer		m_timer;
		private IFlexAnimationEvent				m_iEvent;
		//from any other thread:
		private UpdateTimerCallback				m_updateTimer;
		/// <summary>
		/// Argument array reused by every Control.Invoke call in EnableTimer; its single slot holds
		/// the requested enable flag.
		/// </summary>
		private object[]						m_updateTimerObjectList;

		/// <summary>
		/// Due time in GetTime milliseconds for the next frame; 0 means nothing is scheduled, so
		/// ResetTimeout anchors the schedule at the current time.
		/// </summary>
		private long							m_timeOut;
		/// <summary>
		/// Whole-route repeats left: -1 repeats without end, a positive count is decremented at
		/// each rewind, and 0 stops when the route ends.
		/// </summary>
		private int								m_repeatAll;
		private bool							m_b_isRunning;

		public const string  EVENT_ANIMATIONSTART   = "animationstart";
		public const string  EVENT_ANIMATIONSTOP    = "animationstop";

		public FlexAnimation()
		{
		}

		public FlexAnimation(object userData, System.Windows.Forms.Control control, IFlexAnimationEvent iEvent)
		{
			try
			{
				Initialize(userData, control, iEvent);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public void Initialize(object userData, System.Windows.Forms.Control control, IFlexAnimationEvent iEvent)
		{
			try
			{
				m_userData = userData;
				m_control = control;
				m_iEvent = iEvent;
				m_route = null;
				m_step = null;
				m_timer = new System.Windows.Forms.Timer();
				m_timer.Enabled = false;
				// Tick period of 20 ms; when ticks fall behind, HandleTick catches up by applying
				// several frames in one tick.
				m_timer.Interval = 20;
				m_timer.Tick += new System.EventHandler(this.AnimateOnTick);
				//delegate to update timer operation from any other thread:
				m_updateTimer = new UpdateTimerCallback(UpdateTimer);
				m_updateTimerObjectList = new object[1];
				//end.
				m_b_isRunning = false;
				m_timeOut = 0;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public void Dispose()
		{
			try
			{
				lock (this)
				{
					Stop();
					if (null!=m_timer)
					{
						m_timer.Dispose();
						m_timer = null;
					}
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}


		private void UpdateTimer(bool b_enabled)
		{
			try
			{
				if (null!=m_timer)
				{
					m_timer.Enabled = b_enabled;
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}


		public static long GetTime()
		{
			try
			{
				DateTime dtNow = DateTime.UtcNow;
				// Milliseconds on a continuous UTC clock, so deadlines keep working across midnight.
				return dtNow.Ticks / TimeSpan.TicksPerMillisecond;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		private void ResetTimeout()
		{
			try
			{
				// The first call after a reset starts from now; later calls add to the previous
				// due time rather than to the clock, so late ticks do not push the schedule back.
				if (m_timeOut == 0)
					m_timeOut = GetTime();
				// Each tick of the step is due Interval/Steps ms (at least 1 ms) after the previous
				// one, using integer division. Example: 1000 ms over 10 steps is 100 ms apart.
				m_step.Steps = (m_step.Steps==0)?(1):(m_step.Steps);
				m_timeOut += Math.Max(1, Math.Abs(m_step.Interval / m_step.Steps));
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		private int Steps2Take()
		{
			try
			{
				if (GetTime() < m_timeOut || null==m_step)
					return 0;
				m_step.Steps = (m_step.Steps==0)?(1):(m_step.Steps);
				// A zero interval asks for the whole segment to be applied at once.
				if (0==m_step.Interval)
				{
					return m_step.Steps;
				}
				else if (m_step.Interval/m_step.Steps==0)
				{
					return 1;
				}				
				// Example: with frames 100 ms apart and the clock 250 ms past the due time,
				// 250/100 + 1 = 3 frames are owed.
				return (int)((GetTime() - m_timeOut) / Math.Abs(m_step.Interval/m_step.Steps)) + 1;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		private void EnableTimer(bool b_enable)
		{
			// The timer is touched only when its current state differs from the request.
			if (b_enable && (false==m_timer.Enabled) || (false==b_enable && true==m_timer.Enabled))
			{
				// With a live control, the change is marshalled to the control's thread through
				// Invoke; without one, the timer is set directly.
				if (null!=m_control && false==m_control.IsDisposed)
				{
					m_updateTimerObjectList[0] = b_enable;
					m_control.Invoke(m_updateTimer, m_updateTimerObjectList);
				}
				else
					m_timer.Enabled = b_enable;
			}
		}

		public void Start(int repeatAll,
						  string steps,			//list of steps
						  string interval,		//list of intervals (ms)
						  string repeat,		//list of repeats
						  string[] boundsEnd)	//list of "lists of final values"
		{
			try
			{
				lock (this)
				{
					// A new Start replaces any route still in progress.
					if (null!=m_route)
					{
						m_route.Dispose();
						m_route = null;
						m_step = null;
					}
					m_route = new AnimationRoute(steps, interval, repeat, boundsEnd);
					// An empty route, caused by bad or mismatched lists, is reported as ERROR and
					// nothing starts.
					if (null==m_route || 0==m_route.Count)
					{
						m_iEvent.FlexAnimationEvent(this, m_userData, ANIMATION_EVENT_TYPE.ERROR, "Can't create animation route.");
						return;
					}
					// Clearing the due time makes ResetTimeout anchor the first frame at the
					// current time.
					m_timeOut = 0;
					m_repeatAll = repeatAll;
				}
				m_iEvent.FlexAnimationEvent(this, m_userData, ANIMATION_EVENT_TYPE.START, "Animation has started.");
				if (m_route.AnimationSteps>0)
				{
					// The first segment's starting values are sent before the timer runs; the
					// array is new but holds the same AnimationChange objects, so listeners keep
					// references that later frames update.
					m_step = (AnimationStep)m_route.GetNextStep();
					AnimationChange[] bounds = new AnimationChange[m_step.Bounds.Length];
					for (int i=0;i<m_step.Bounds.Length;i++)
					{
						bounds[i] = m_step.Bounds[i];
					}
					m_iEvent.FlexAnimationSetBounds(this, m_userData, bounds);
					ResetTimeout();
					m_b_isRunning = true;
					EnableTimer(true);
				}
				else
				{
					m_iEvent.FlexAnimationEvent(this, m_userData, ANIMATION_EVENT_TYPE.STOP, "Animation has stopped.");
					m_route.Dispose();
					m_route = null;
					m_step = null;
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public void Stop()
		{
			try
			{
				// Only the flag is cleared; the route is released and the repeat count and due
				// time are zeroed on the next tick in HandleTick.
				m_b_isRunning = false;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		private void HandleTick()
		{
			try
			{
				if (false == m_b_isRunning)
				{
					if (null!=m_route)
					{
						m_route.Dispose();
						m_route = null;
						m_step = null;
					}
					m_repeatAll = 0;
					m_timeOut = 0;
					return;
				}
				if (null==m_route || null==m_step)
					return;
				if (GetTime() >= m_timeOut)
				{
					// Catch-up loop: each pass advances one frame and reschedules, repeating while
					// Steps2Take still reports frames owed.
					int steps = Steps2Take();
					do
					{
						if (null==m_route)
							return;
						// A finished segment has every value snapped to End and sent, so it lands
						// exactly on its waypoint despite the truncated interpolation.
						if (m_step.Change())
						{
							AnimationChange[] bounds = new AnimationChange[m_step.Bounds.Length];
							for (int i=0;i<m_step.Bounds.Length;i++)
							{
								m_step.Bounds[i].Current = m_step.Bounds[i].End;
								bounds[i] = m_step.Bounds[i];
							}
							m_iEvent.FlexAnimationSetBounds(this, m_userData, bounds);

							// At the end of the route, it rewinds while m_repeatAll allows;
							// otherwise it raises STOP and returns.
							m_step = (AnimationStep)m_route.GetNextStep();
							if (null==m_step)
							{
								if (-1==m_repeatAll || m_repeatAll>0)
								{
									if (m_repeatAll>0)
										m_repeatAll--;
									m_route.Rewind();
									m_step = (AnimationStep)m_route.GetNextStep();
								}
								else
								{
									m_iEvent.FlexAnimationEvent(this, m_userData, ANIMATION_EVENT_TYPE.STOP, "Animation has stopped.");
									return;
								}
							}
						}
						else
						{
							// During catch-up, intermediate frames advance silently; values are
							// sent only on a pass where exactly one frame is owed.
							if (null!=m_step && 1 == steps)	//dont repeat any step more than one time at once:
							{
								AnimationChange[] bounds = new AnimationChange[m_step.Bounds.Length];
								for (int i=0;i<m_step.Bounds.Length;i++)
								{
									bounds[i] = m_step.Bounds[i];
								}
								m_iEvent.FlexAnimationSetBounds(this, m_userData, bounds);
							}
						}
						if (null!=m_step)
							ResetTimeout();
						steps = Steps2Take();
					}
					while(steps>0);
				}
			}
			catch (Exception ex)
			{
				// Errors during a tick are reported as ERROR events instead of being thrown out of
				// the Tick handler.
				m_iEvent.FlexAnimationEvent(this, m_userData, ANIMATION_EVENT_TYPE.ERROR, "Animation exception error: [" + ex.ToString() + "].");
			}
		}

		private void AnimateOnTick(object sender, System.EventArgs e)
		{
			try
			{
				lock (this)
				{
					HandleTick();
				}
			}
			catch (Exception ex)
			{
				m_iEvent.FlexAnimationEvent(this, m_userData, ANIMATION_EVENT_TYPE.ERROR, "Animation exception error: [" + ex.ToString() + "].");
			}
		}

		/// <summary>
		/// Angle in degrees of the overall movement from Begin to End of the x and y changes.
		/// Example: x from 0 to 10 and y from 0 to 10 with b_invertedY false gives y = -10 and
		/// Atan2(-10,10) = -45.
		/// </summary>
		public static int CalculateDirection(AnimationChange xChange, AnimationChange yChange, bool b_invertedY)
		{
			int x = (null!=xChange)?(xChange.End - xChange.Begin):(0);
			int y = (null!=yChange)?(yChange.End - yChange.Begin):(0);
			//assuming standard screen coordinates (vertical screen is inverted):
			y = (b_invertedY)?(y):(-y);

			//avoid division by 0 error, do some checks here:
			if (0==x)
			{
				// Straight vertical or horizontal moves are answered without Atan2, giving 90,
				// -90, 0 or 180, and no movement at all gives 0.
				if (y>0)
					return 90;
				else if (y<0)
					return -90;
				else 
					return 0;
			}
			if (0==y)
			{
				if (x>0)
					return 0;
				else
					return 180;
			}
			//end check.
			return (int)(Math.Atan2(y,x) * (180.0/Math.PI));
		}

		/// <summary>
		/// Builds the comma-separated waypoint list for coordinate c1 from the other coordinate's
		/// waypoints and one angle per segment. It starts at c1Start and, for each segment, adds
		/// the c2 change converted through the tangent of that angle. A non-empty c1Steps is
		/// returned unchanged, and mismatched list lengths return null.
		/// </summary>
		public static string InterpreteDirection
										 (int	   c1Start, 
										  string   c1Steps,
										  string   c2Steps,
                                          string   directionSteps,          //calculated separately with CalculateDirection function      	   
                                          int	   length,
                                          bool     b_isX)                   //true=c1 is X, false=c1 is Y
		{
			char[] delimiter = new char[]{','};
			string[] direction, bounds;
			double angle, tangent;
			int c1l, c2l, c2s;
			int c1;
			int counter;

			if (null!=c1Steps && ""!=c1Steps || null==c2Steps || ""==c2Steps || null==directionSteps || ""==directionSteps)
				return c1Steps;
			direction = directionSteps.Split(delimiter);
			bounds = c2Steps.Split(delimiter);	//first element is the exact begining of animation, NOT an end point of the previous transformation
			//parameters are consistent?
			if (null==direction || direction.Length!=length || null==bounds || bounds.Length-1!=length)
				return null;
			c1Steps = c1Start.ToString();
			c1 = c1Start;
			c2s = int.Parse(bounds[0]);
			for (counter=0;counter<length;++counter)
			{
				c1Steps += ",";
				// Angles are parsed with the invariant culture, so '.' is the decimal separator
				// whatever the locale.
				angle = double.Parse(direction[counter], System.Globalization.CultureInfo.InvariantCulture);
				tangent = Math.Tan(angle*(Math.PI/180.0));
				c2s = int.Parse(bounds[counter]);
				c2l = int.Parse(bounds[counter+1]);
				if (b_isX)
				{
					// With c1 as X, a move along c2 converts as dx = dc2 / tan(angle), and a zero
					// tangent keeps X at c1Start; for example, angle 45 with c2 going from 0 to 20
					// adds 20.
					if (0.0==tangent)
						c1 = c1Start;
					else
						c1 = (int)((c2l-c2s) / tangent + c1);
				}
				else
				{
					// With c1 as Y, the move converts as dy = dc2 * tan(angle).
					c1 = (int)((c2l-c2s) * tangent + c1);
				}
				c1Steps += c1.ToString();
			}
			return c1Steps;
		}
	}
}
