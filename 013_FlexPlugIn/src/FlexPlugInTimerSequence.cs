/*
 * Runs a timed sequence of named items and reports each one to the host as an event when its time
 * comes. TimerSequenceRoute turns comma-separated item, interval and repeat lists into steps and
 * hands them out through GetNextStep. Start builds a route, sets an absolute deadline and enables
 * a Windows Forms timer; each tick compares the clock with that deadline, raises the item event,
 * advances, and then rewinds the route for another pass or stops. Stop only clears a flag, and the
 * next tick does the teardown.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using FlexInterop;

//
// Flex plugin for scheduling a sequence of timers
//
namespace FlexPlugIn
{
	public class TimerSequenceStep
	{
		private string	m_item;
		private int		m_interval;
		private int		m_repeat;

		public string Item
		{
			get { return m_item; }
			set { m_item = value; }
		}
		public int Interval
		{
			get { return m_interval; }
			set { m_interval = value; }
		}
		public int Repeat
		{
			get { return m_repeat; }
			set { m_repeat = value; }
		}

		public TimerSequenceStep()
		{
			Item = "UNKNOWN";
			Interval = 1000;
			Repeat = 0;
		}
	}
	public class TimerSequenceRoute : ArrayList
	{
		private FlexPlugInTimerSequence	m_flexPlugIn;
		private IFlexPlugIn				m_iFlexPlugIn;
		private int							m_current;
		private int							m_repeat;

		public TimerSequenceRoute(FlexPlugInTimerSequence flexPlugIn, IFlexPlugIn iFlexPlugIn, string item, string interval, string repeat)
		{
			try
			{
				m_flexPlugIn = flexPlugIn;
				m_iFlexPlugIn = iFlexPlugIn;

				string []itemList = null;
				string []intervalList = null;
				string []repeatList = null;

				TimerSequenceStep sequenceStep;

				int items = -1;

				// The first list fixes the step count and the others are only checked against it;
				// a missing or shorter interval or repeat list comes back null, so every step gets
				// 1000 ms or 0.
				itemList = SplitList(item, ref items);

				intervalList = SplitList(interval, ref items);

				repeatList = SplitList(repeat, ref items);

				for(int i = 0; i < items; i++)
				{
					sequenceStep = new TimerSequenceStep();

					sequenceStep.Item = itemList[i];
					// Convert.ToInt32 throws on a non-numeric entry; the catch reports it, and the
					// route keeps only the steps added before it.
					sequenceStep.Interval = intervalList != null ? Convert.ToInt32(intervalList[i]) : 1000;
					sequenceStep.Repeat = repeatList != null ? Convert.ToInt32(repeatList[i]) : 0;

					this.Add(sequenceStep);
				}

				m_current = 0;
				m_repeat = 0;
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(m_flexPlugIn, "FlexPlugInTimerSequence exception error", exc.ToString());
			}

		}

		public void Dispose()
		{
		}

		public string[] SplitList(string serialized, ref int items)
		{
			char[] separator = {','};

			try
			{
				if(null == serialized)
				{
					return null;
				}

				string []splitArray = serialized.Split(separator);

				// Checkings
				if(-1 == items)
				{
					// A trailing comma leaves an empty last entry, which is not counted: "a,b,"
					// splits into three entries but gives items = 2.
					if((null == splitArray[splitArray.Length - 1]) || ("" == splitArray[splitArray.Length - 1]))
					{
						items = splitArray.Length - 1;
					}
					else
					{
						items = splitArray.Length;
					}
				}
				else if(splitArray.Length < items)
				{
					// Only shorter lists are rejected; extra entries past the step count are
					// ignored by the constructor loop.
					return null;
				}

				return splitArray;
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(m_flexPlugIn, "FlexPlugInTimerSequence exception error", exc.ToString());
			}

			return null;
		}

		/// <summary>
		/// A step with Repeat n is returned n + 1 times in a row, and one with Repeat 0 once; null is
		/// returned once every step is used up, until Reset.
		/// </summary>
		public TimerSequenceStep GetNextStep()
		{
			try
			{
				TimerSequenceStep sequenceStep;

				// For a step with Repeat 2, the first call takes the branch below and sets
				// m_repeat to 2 without advancing; the next two calls come here, counting down to
				// 1 and then 0, and the last moves m_current on.
				if(0 < m_repeat)
				{
					m_repeat--;

					sequenceStep = (TimerSequenceStep)this[m_current];

					if(0 == m_repeat)
					{
						m_current++;
					}

					return sequenceStep;
				}
				else if(Count > m_current)
				{
					sequenceStep = (TimerSequenceStep)this[m_current];

					m_repeat = sequenceStep.Repeat;

					if(0 == m_repeat)
					{
						m_current++;
					}

					return sequenceStep;
				}
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(m_flexPlugIn, "FlexPlugInTimerSequence exception error", exc.ToString());
			}

			return null;
		}

		public void Reset()
		{
			try
			{
				m_repeat = 0;
				m_current = 0;
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(m_flexPlugIn, "FlexPlugInTimerSequence exception error", exc.ToString());
			}
	}
	}
	public class FlexPlugInTimerSequence : FlexPlugInBase
	{
		#region Events
		/// <summary>
		/// Event names passed to the host's FlexPlugInEvent when a run starts, stops or reaches an
		/// item.
		/// </summary>
		public const string	EVENT_START = "start";
		public const string	EVENT_STOP	= "stop";
		public const string EVENT_ITEM	= "item";
		#endregion

		#region Variables
		private string					m_item;
		private TimerSequenceRoute		m_route;
		private TimerSequenceStep		m_step;

		/// <summary>
		/// Tick runs on the thread that owns the message loop; the 100 ms interval only sets how
		/// often the deadline is checked, so an item event can come about one tick late.
		/// </summary>
		private System.Windows.Forms.Timer m_timer;
		private UpdateTimerCallback		m_updateTimer;
		private object[]				m_updateTimerObjectList;

		/// <summary>
		/// Absolute deadline in milliseconds from GetTime; 0 means none is set yet.
		/// </summary>
		private long					m_timeOut;

		/// <summary>
		/// Passes still allowed after the current one: -1 repeats forever, n gives n more passes,
		/// and 0 stops after this one.
		/// </summary>
		private int						m_repeatAll;

		private bool					m_b_isRunning;

		/// <summary>
		/// Re-entry guard for TimerOnTick: lock(this) does not block the thread that already holds
		/// it, so this flag is what turns away a nested tick on the same thread.
		/// </summary>
		private bool					m_b_busy;

		#endregion

		public string Item
		{
			get { return m_item; }
		}

		public FlexPlugInTimerSequence(IFlexPlugIn iFlexPlugIn, Control parentControl) : base(iFlexPlugIn, parentControl)
		{
			try
			{
				m_timer = new System.Windows.Forms.Timer(); 
				m_timer.Enabled = false;
				m_timer.Interval = 100;
				m_timer.Tick += new EventHandler(this.TimerOnTick);

				m_updateTimer = new UpdateTimerCallback(UpdateTimer);
				m_updateTimerObjectList = new object[1];

				m_b_isRunning = false;

				m_b_busy = false;

				m_timeOut = 0;
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInTimerSequence exception error", exc.ToString());
			}
		}

		public override string Type()
		{
			return "timeline";
		}

		public override string Version()
		{
			return "0.01 - 2006/05/09";
		}

		public override string Author()
		{
			return "XQZ";
		}

		public override string Description()
		{
			return "Flex plugin - Timeline plugin";
		}

		public override bool Dispose()
		{
			try
			{
				return true;
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInTimerSequence exception error", exc.ToString());
			}

			return false;
		}

		/// <summary>
		/// Called through the parent control's Invoke, so the timer's Enabled changes on that
		/// control's thread.
		/// </summary>
		private void UpdateTimer(bool b_enabled)
		{
			try
			{
				if(null != m_timer)
				{
					m_timer.Enabled = b_enabled;
				}
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInTimerSequence exception error", exc.ToString());
			}
		}

		private long GetTime()
		{
			try
			{
				DateTime now = DateTime.UtcNow;

				// Milliseconds on a continuous UTC clock, so timeouts keep working across midnight.
				return now.Ticks / TimeSpan.TicksPerMillisecond;
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInTimerSequence exception error", exc.ToString());
			}

			return 0;
		}

		private void EnableTimer(bool b_enable)
		{
			try
			{
				if		((true	== b_enable) && (false == m_timer.Enabled))
				{
						// Update Timer
						if((null != m_parentControl) && (false == m_parentControl.IsDisposed))
						{
							m_updateTimerObjectList[0] = b_enable;
							// Invoke blocks until UpdateTimer has run on the parent control's
							// thread; without a live parent control the timer is switched
							// directly.
							m_parentControl.Invoke(m_updateTimer, m_updateTimerObjectList);
						}
						else
						{
							m_timer.Enabled = b_enable;
						}
				}
				else if ((false	== b_enable) && (true == m_timer.Enabled))
				{
						// Update Timer
						if((null != m_parentControl) && (false == m_parentControl.IsDisposed))
						{
							m_updateTimerObjectList[0] = b_enable;
							m_parentControl.Invoke(m_updateTimer, m_updateTimerObjectList);
						}
						else
						{
							m_timer.Enabled = b_enable;
						}
				}
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInTimerSequence exception error", exc.ToString());
			}
		}

		/// <summary>
		/// Each deadline is added to the previous one, not to the current time, so late ticks do
		/// not shift later steps: starting at 50000 with intervals 1000 and 500 gives 51000 and
		/// 51500 even if the first tick fires at 51080.
		/// </summary>
		private void ResetTimeout()
		{
			if(0 == m_timeOut)
			{
				m_timeOut = GetTime();
			}

			m_timeOut += m_step.Interval;
		}

		public void Start(int repeatAll, string item, string interval, string repeat)
		{
			try
			{
				lock(this)
				{
					if(null != m_route)
					{
						m_route.Dispose();

						m_route = null;

						m_step = null;
					}

					// Clearing the deadline makes the first step's interval count from now
					// instead of from an earlier run.
					m_timeOut = 0;

					m_repeatAll = repeatAll;

					m_route = new TimerSequenceRoute(this, m_iFlexPlugIn, item, interval, repeat);

					if(null == m_route)
					{
						m_step = null;

						return;
					}

					// With no steps the run ends here: no start event is raised and the timer is
					// not enabled.
					if(0 == m_route.Count)
					{
						m_route.Dispose();

						m_route = null;

						m_step = null;

						return;
					}

					m_step = m_route.GetNextStep();

					if(null == m_step)
					{
						m_route.Dispose();

						m_route = null;

						return;
					}

					// The first item is reported only after its own interval, since each step's
					// interval is the wait before its item event.
					ResetTimeout();
					
					m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_START, null, "Sequence timer has started.");

					EnableTimer(true);

					m_b_isRunning = true;
				}
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInTimerSequence exception error", exc.ToString());
			}	
		}

		public void Stop()
		{
			try
			{
				// Only the flag changes here; the next tick disables the timer, drops the route,
				// clears the pass count and deadline, and raises the stop event.
				m_b_isRunning = false;
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInTimerSequence exception error", exc.ToString());
			}	
		}

		private void TimerOnTick(Object sender, EventArgs e)
		{
			try
			{
				lock(this)
				{
					if(true == m_b_busy)
					{
						return;
					}

					m_b_busy = true;

					if(false == m_b_isRunning)
					{
						EnableTimer(false);

						if(null != m_route)
						{
							m_route.Dispose();

							m_route = null;

							m_step = null;
						}

						m_repeatAll = 0;

						m_timeOut = 0;

						m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_STOP, null, "Sequence timer has stopped.");
					}
					else if(null != m_route && null != m_step)
					{
						// Check Timeout
						if(GetTime() >= m_timeOut)
						{
							if(null != m_step)
							{
								m_item = m_step.Item;
								
								m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_ITEM, null, "Scheduling item " + m_item.ToString() + " has been reached.");
							}

							// The event for the step just reached is raised before advancing, so
							// m_item keeps that step's item until the next deadline.
							m_step = m_route.GetNextStep();
					
							if(null != m_step)
							{
								ResetTimeout();
							}
							else if(-1 == m_repeatAll || 0 < m_repeatAll)
							{
								// With repeatAll 1, the first exhausted pass lowers it to 0 and
								// rewinds; the second finds 0 and takes the stop branch, giving
								// repeatAll + 1 passes, while -1 never changes.
								if(0 < m_repeatAll)
								{
									m_repeatAll--;
								}

								m_route.Reset();
								m_step = m_route.GetNextStep();

								ResetTimeout();
							}
							else
							{
								EnableTimer(false);
								
								m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_STOP, null, "Sequence timer has stopped.");
							}
						}
					}
				}
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInTimerSequence exception error", exc.ToString());
			}

			m_b_busy = false;
		}
	}
}
