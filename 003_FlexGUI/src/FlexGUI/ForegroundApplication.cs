/*
 * A nearly invisible, borderless black form covers the primary screen while an external program
 * runs, and a click on it brings that program's window to the front. The constructor shows the
 * overlay. Start records the program and its arguments, hooks the click handler and launches a
 * background thread running ThreadWait. ThreadWait starts the process, blocks until it exits, then
 * closes and disposes the form. Stop kills the process if it is still running. Each method catches
 * every exception, reports it through the owning FlexGUI's OnError and closes the form.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using FlexControl;

namespace FlexGUI
{
	internal class ForegroundApplication : System.Windows.Forms.Form
	{
		public const int SM_CXSCREEN = 0;
		public const int SM_CYSCREEN = 1;
		public const int SW_HIDE = 0;
		public const int SW_SHOWNORMAL = 1;
		public const int SW_NORMAL = 1;
		public const int SW_SHOWMINIMIZED = 2;
		public const int SW_SHOWMAXIMIZED = 3;
		public const int SW_MAXIMIZE = 3;
		public const int SW_SHOWNOACTIVATE = 4;
		public const int SW_SHOW = 5;
		public const int SW_MINIMIZE = 6;
		public const int SW_SHOWMINNOACTIVE = 7;
		public const int SW_SHOWNA = 8;
		public const int SW_RESTORE = 9;
		public const int SW_SHOWDEFAULT = 10;
		public const int SW_FORCEMINIMIZE = 11;
		public const int SW_MAX = 11;
		
		private FlexGUI m_flexGUI;
		private System.Diagnostics.Process m_process;
		private System.Threading.Thread m_thread;
		
		private string m_application;
		private string m_parameterList;

		public ForegroundApplication(FlexGUI flexGUI)
		{
			m_flexGUI = flexGUI;
			
			try
			{
				// The low opacity makes the form practically invisible. It still exists as a
				// window, so the Click handler added in Start has something to receive clicks.
				Opacity = 0.01;
				ControlBox = false;
				BackColor = System.Drawing.Color.Black;
				FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
				// The form is sized to the primary screen only.
				SetBounds(0, 0, Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
				Show();
				
				System.Threading.Thread.Sleep(100);
			}
			catch (Exception exception)
			{
				m_flexGUI.OnError(null, exception);
				Close();
				Dispose();
			}
		}

		/// <summary>
		/// This runs on m_thread, not on the thread that created the form, so only this background
		/// thread is blocked by WaitForExit. It relies on Start having set m_application and
		/// m_parameterList before the thread was started.
		/// </summary>
		public void ThreadWait()
		{
			try
			{
				// m_process stays null until this line runs, so Stop and OnClick see no process
				// before then.
				m_process = System.Diagnostics.Process.Start(m_application, m_parameterList);
				m_process.WaitForExit();
				Close();
				Dispose();
			}
			catch (Exception exception)
			{
				m_flexGUI.OnError(null, exception);
				Close();
				Dispose();
			}
		}
		
		public void Stop()
		{
			try
			{
				// If no process was ever started, Stop does nothing and the overlay stays open.
				// Otherwise ThreadWait closes the overlay once the program has ended.
				if(m_process != null && !m_process.HasExited)
				{
					m_process.Kill();
				}
			}
			catch (Exception exception)
			{
				m_flexGUI.OnError(null, exception);
				Close();
				Dispose();
			}
		}
		
		public void Start(string application, string parameterList)
		{
			try
			{
				// The handler is subscribed before the thread starts, so a click can arrive before
				// m_process is assigned.
				Click += new EventHandler(OnClick);
				m_application = application;
				m_parameterList = parameterList;
				m_thread = new System.Threading.Thread(new System.Threading.ThreadStart(ThreadWait));
				m_thread.Start();
			}
			catch (Exception exception)
			{
				m_flexGUI.OnError(null, exception);
				Close();
				Dispose();
			}
		}

		private void OnClick(object sender, System.EventArgs e)
		{
			try
			{
				// If the click comes before ThreadWait has assigned m_process, this throws. The
				// catch then reports the error and closes the overlay.
				Microsoft.VisualBasic.Interaction.AppActivate(m_process.Id);
			}
			catch (Exception exception)
			{
				m_flexGUI.OnError(null, exception);
				Close();
				Dispose();
			}
		}
	}
}
