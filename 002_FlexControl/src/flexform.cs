/*
 * A Windows Forms window driven by a FlexControl built from its XML node. Load, first activation,
 * show, closing and paint are forwarded as named events, and the form owns the timers listed under
 * its timer children. A 300 ms timer polls the foreground window and raises foregroundwindow when
 * another window comes to the front, keeping that window's handle in PreviousWindow. A form not
 * marked as main is hidden rather than closed when a modeless close is requested, so the same
 * instance can be shown again.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.XPath;

using FlexXML;

namespace FlexControl
{
	/// <summary>
	/// Summary description for FlexForm.
	/// </summary>
	public class FlexForm : Form
	{
		// Windows Api's

		[DllImport ("user32")]
		public static extern int GetForegroundWindow();

		[DllImport ("user32")]
		public static extern int GetActiveWindow();

		// events/messages
		private const int WM_ACTIVATE = 0x0006;
		private const int WM_SETFOCUS = 0x0007;

		private const int WA_INACTIVE = 0;
		private const int WA_ACTIVE = 1;
		private const int WA_CLICKACTIVE = 2;

		private FlexControl				m_flexControl = null;
		/// <summary>
		/// Set on the first Activated event so that activated is raised only once per form.
		/// </summary>
		private bool					m_b_activated;
		/// <summary>
		/// Handle of the last window other than this form that came to the front; it is 0 until
		/// that first happens.
		/// </summary>
		private int						m_wndPrevious;
		private int						m_wndLast;		// last foreground window seen, this form included
		private System.Windows.Forms.Timer	m_timerWnd;
        private ArrayList					m_timerList;
		private ToolTip					m_tltManager;
		private System.ComponentModel.IContainer m_tltComponents;	
		private bool					m_b_isMainForm;
        private bool					m_b_isClosing;

		protected override CreateParams CreateParams
		{
			get 
			{
				CreateParams createParams = base.CreateParams;
				return createParams;
			}
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FlexForm));
			this.SuspendLayout();
			// 
			// FlexForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 273);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "FlexForm";
			this.ResumeLayout(false);
		}

		public FlexControl FlexControl 
		{ 
			get { return this.m_flexControl; }
			set { ; }
		}

		public ArrayList TimerList 
		{ 
			get {return this.m_timerList; } 
			set { ; }
		}

		public int PreviousWindow 
		{ 
			get { return this.m_wndPrevious; }
			set { ; }
		}

		public ToolTip ToolTipManager 
		{ 
			get { return this.m_tltManager; }
			set { ; }
		}

		public bool IsMainForm 
		{ 
			get { return this.m_b_isMainForm; }
			set { this.m_b_isMainForm= value; }
		}

		public bool IsClosing 
		{ 
			get { return this.m_b_isClosing; }
		}


		public FlexForm(XPathNodeIterator iter, 
			FlexControl parent,
			IFlexControl iFlexControl)
		{
			try
			{
				// This turns off the cross-thread check for every control in the process, not only
				// for this form.
				System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = false;
		
				this.m_tltComponents= new System.ComponentModel.Container();
				this.m_tltManager= new ToolTip(m_tltComponents);

				this.m_flexControl= new FlexControl(iter, this, true, parent, iFlexControl, false);

				// Styling, DoubleBuffering, etc.
				this.SetStyle(ControlStyles.UserPaint 
							| ControlStyles.AllPaintingInWmPaint 
							| ControlStyles.DoubleBuffer, 
							true);
				this.UpdateStyles();

				this.m_wndPrevious= 0;
				this.m_b_activated= false;

				// create timers ...
				this.m_timerList= new ArrayList();

				XPathNodeIterator iterTimer= iter.Current.Select("timer");					
				while(iterTimer.MoveNext()) 
				{
					// Each timer child becomes a FlexTimer bound to this form's FlexControl.
					this.m_timerList.Add(new FlexTimer(iterTimer, this.m_flexControl, iFlexControl));
				}

				// generic members
				this.m_b_isClosing= false;

				this.Load += new EventHandler(this.OnLoad);
				this.Activated += new System.EventHandler(this.OnActivated);
				this.Closing += new CancelEventHandler(this.OnClosing);
				this.Paint += new PaintEventHandler(this.OnPaint);

				this.m_timerWnd = new System.Windows.Forms.Timer();
				this.m_timerWnd.Interval = 300;
				this.m_timerWnd.Enabled = true;
				this.m_timerWnd.Tick += new System.EventHandler(this.OnTick);

				this.m_b_isMainForm= false;
			}
			catch(Exception e) 
			{
				throw e;
			}
		}

		public void SetStartPosition(string startPosition)
		{
			// Only the exact text centerscreen centres the form; any other value, null included,
			// gives Manual placement.
			if(startPosition == "centerscreen")
			{
				this.StartPosition= FormStartPosition.CenterScreen;
			}
			else 
			{
				this.StartPosition= FormStartPosition.Manual;
			}
		}

		public void SetWindowState(string windowState)
		{
			switch(windowState) 
			{
				case "minimized": 
					this.WindowState= FormWindowState.Minimized;
					break;
				
				case "maximized":
					this.WindowState= FormWindowState.Maximized;
					break;
				
				// Any value other than minimized or maximized, null included, restores Normal.
				default:
					this.WindowState= FormWindowState.Normal;
					break;
			}
		}

		private void OnLoad(object sender, EventArgs e)
		{
			try
			{
				this.FlexControl.HandleEvent(e, "load", null, "Form is loaded.", true);
			}
			catch(Exception exception) 
			{
				throw exception;
			}
		}

		private void OnActivated(object sender, EventArgs e)
		{
			try
			{
				if(!this.m_b_activated)
				{
					this.m_b_activated= true;
					this.FlexControl.HandleEvent(e, "activated", null, "Form is activated.", true);
				}
			}
			catch(Exception exception) 
			{
				throw exception;
			}
		}

		private void OnTick(object sender, EventArgs e)
		{
			try
			{
				int wndNow;
				try
				{
					wndNow= GetForegroundWindow();
				}
				catch(Exception)
				{
					// Hosts without user32 (Mono on Linux): the active form of this program stands
					// for the foreground window.
					wndNow= (Form.ActiveForm != null) ? Form.ActiveForm.Handle.ToInt32() : 0;
				}
                // Runs the event when another window comes to the front and differs from the last
                // one seen; m_wndPrevious keeps the last other window. ToInt32 throws on
                // a 64-bit handle that does not fit.
                if(this.Handle.ToInt32() != wndNow && wndNow != this.m_wndLast)
				{
					// Example: with window A in front, the first tick fires and stores A, and
					// later ticks with A still in front do nothing. Switching to this form updates
					// only m_wndLast, so a return to A fires again.
					this.m_wndPrevious= wndNow;
					this.FlexControl.HandleEvent(e, "foregroundwindow", null, "Foreground window changed.", true);
				}
				this.m_wndLast= wndNow;
			}
			catch(Exception exception) 
			{
				throw exception;
			}
		}

		/// <summary>
		/// Declared with new, so a call through a Form or Control reference runs the base Show and
		/// skips this one. Non-main forms have finalization suppressed before they appear.
		/// </summary>
		public new void Show() 
		{ 
			try 
			{
				if(!this.m_b_isMainForm) GC.SuppressFinalize(this);
				base.Show();
			}
			catch(Exception e) 
			{
				throw e;
			}
		}

		public new void ShowDialog() 
		{ 
			try 
			{
				// The show event is raised with null arguments before the modal loop starts; the
				// modeless Show raises none.
				this.FlexControl.HandleEvent(null, "show", null, "", true);
				base.ShowDialog();
			}
			catch(Exception e) 
			{
				throw e;
			}
		}

		private void OnClosing(object sender, CancelEventArgs e)
		{
			try
			{
				this.m_b_isClosing= true;
				this.FlexControl.HandleEvent(e, "closing", null, "Form is closing.", true);

                // Only modeless non-main forms are kept: the close is cancelled and the form
                // hidden after the closing event has already run. Main forms and modal dialogs
                // close normally.
                if(!this.m_b_isMainForm && !Modal)
				{
					this.Hide();
					e.Cancel= true;
				}
			}
			catch(Exception exception) 
			{
				throw exception;
			}
		}

		/// <summary>
		/// The timer is stopped and released, the tooltip container released, then base.Dispose
		/// is called.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if(this.m_timerWnd != null) this.m_timerWnd.Enabled = false; 
				if(disposing && this.m_timerWnd != null) this.m_timerWnd.Dispose();
				if(disposing && this.m_tltComponents != null)
				{
					this.m_tltComponents.Dispose();
				}
				base.Dispose(disposing);
			}
			catch(Exception exception) 
			{
				throw exception;
			}
		}

		private void OnPaint(object sender, PaintEventArgs e)
		{
			// The form's own control is notified first, then each child FlexControl directly under
			// it, with null event arguments.
			this.FlexControl.HandleEvent(e, "paint", null, "Paint event.", true);
            
			foreach(FlexControl flexControl in this.FlexControl.Childs) 
			{
				flexControl.HandleEvent(null, "paint", null, "Paint event", true);
			}
		}
	}
}
