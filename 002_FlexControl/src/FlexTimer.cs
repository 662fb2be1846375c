/*
 * Wraps a WinForms timer in a FlexControl so that the script layer receives its ticks. The timer
 * is created disabled, and each tick is raised as a "tick" event on the FlexControl.
 */
using System;
using System.Windows.Forms;
using System.Xml.XPath;

using FlexControl;

namespace FlexControl
{
	public class FlexTimer  
	{
    		private FlexControl m_flexControl;
    		private System.Windows.Forms.Timer m_timer;
   	 
		public FlexControl FlexControl
		{
			get 
			{
				return m_flexControl;
			}
			set
			{
			}
		}
    
		public FlexTimer( XPathNodeIterator iter, FlexControl parent, IFlexControl iFlexControl )
		{
			try 
			{
		
				m_timer = new System.Windows.Forms.Timer();
				m_timer.Tick += new System.EventHandler(this.OnTick);
				m_timer.Enabled = false;
				// The Timer itself is the wrapped object, so settings made through this
				// FlexControl reach it.
				m_flexControl = new FlexControl( iter, m_timer, true, parent, iFlexControl, false );
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
    
		void OnTick( object sender, System.EventArgs e)    // Called ~  1000/ Timer.Interval times per second.
		{
			try 
			{
				this.FlexControl.HandleEvent(e, "tick", null, "Timer tick.", true);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}    
  	}
}
