/*
 * An ArrayList of PlugInControl objects that finds a control by name or by plug-in handler and
 * disposes all of them. Exceptions are reported through FlexGUI.OnError, and a failed lookup
 * returns null.
 */
using System;
using System.Collections;
using FlexControl;
using FlexPlugIn;

namespace FlexGUI
{
	public class PlugInControlList : ArrayList
	{
		private FlexGUI m_flexGUI;
		
		public PlugInControlList(FlexGUI flexGUI)
		{
			m_flexGUI = flexGUI;
		}

		public PlugInControl Find(string name)
		{
			try
			{
				// The first match in list order is returned, so a later control with the same name
				// is never found. The foreach cast throws for any item that is not a
				// PlugInControl; that error is reported and null is returned.
				foreach (PlugInControl plugInControl in this)
				{ 
					if(name == plugInControl.Name)
					{
						return(plugInControl);
					}
				}
			}
			catch (Exception exception)
			{
				m_flexGUI.OnError(null, exception);
			}
			
			return(null);
		}

		public PlugInControl Find(FlexPlugInHandler flexPlugInHandler)
		{
			try
			{
				if(flexPlugInHandler == null)
				{
					return(null);
				}
				
				foreach (PlugInControl plugInControl in this)
				{ 
					if(flexPlugInHandler == plugInControl.FlexPlugInHandler)
					{
						return(plugInControl);
					}
				}
			}
			catch (Exception exception)
			{
				m_flexGUI.OnError(null, exception);
			}
			
			return(null);
		}
		
		public void Dispose()
		{
			try
			{
				// An exception from one control ends the loop, so the controls after it are not
				// disposed.
				foreach (PlugInControl plugInControl in this)
				{ 
					plugInControl.Dispose();
				}
			}
			catch (Exception exception)
			{
				m_flexGUI.OnError(null, exception);
			}
		}
	}
}
