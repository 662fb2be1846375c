using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using FlexControl;

namespace FlexGUI
{
	/// <summary>
	/// Near-invisible full-screen overlay that launches an outside program and, when clicked,
	/// brings that program's main window forward.
	/// </summary>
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

		[DllImport("user32")]
		public static extern int GetSystemMetrics(int abc);

		[DllImport("user32")]
		public static extern int SetForegroundWindow(int hwnd);
		
		[DllImport("user32")]
		public static extern int SetActiveWindow(int hWnd);

		[DllImport("user32")]
		public static extern int ShowWindow(int hWnd, int nCmdShow);
		
		public ForegroundApplication(FlexGUI flexGUI)
		{
			m_flexGUI = flexGUI;
			
			try
			{
				// The opacity is kept above zero so the form stays faintly drawn and can still
				// take the clicks that OnClick relies on.
				Opacity = 0.01;
				ControlBox = false;
				BackColor = System.Drawing.Color.Black;
				FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
				// The form is sized to the primary screen only, from SM_CXSCREEN and SM_CYSCREEN.
				SetBounds(0, 0, GetSystemMetrics(SM_CXSCREEN) , GetSystemMetrics(SM_CYSCREEN));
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

		public void ThreadWait()
		{
			try
			{
				m_process = System.Diagnostics.Process.Start(m_application, m_parameterList);
				// When the program exits, the overlay closes itself.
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
				if(m_process != null)
				{
					m_process.Kill();
					Close();
					Dispose();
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
				// Clicks can arrive before Process.Start returns; OnClick then fails on the null
				// process, reports the error and closes the overlay.
				Click += new EventHandler(OnClick);
				m_application = application;
				m_parameterList = parameterList;
				// WaitForExit blocks until the program exits, so it runs off the UI thread.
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
				SetForegroundWindow((int) m_process.MainWindowHandle);
				SetActiveWindow((int) m_process.MainWindowHandle);
				ShowWindow((int) m_process.MainWindowHandle, SW_SHOWNORMAL);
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
