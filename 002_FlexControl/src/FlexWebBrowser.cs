/*
 * Hosts the ActiveX web browser control, set up from an XML node through a FlexControl, and adds a
 * polling wait while the browser reports busy.
 */
using System;
using System.Windows.Forms;
using System.Xml.XPath;
using Microsoft.Win32;

using FlexInterop;
using FlexXML;

namespace FlexControl
{
	public class FlexWebBrowser : AxSHDocVw.AxWebBrowser
	{
		// private variables

		private FlexControl	m_flexControl;		// the link to the common flex controls attributes		

		// constructors

		public FlexWebBrowser(XPathNodeIterator iter, FlexControl parent, IFlexControl iFlexControl)
		{
			try
			{
				m_flexControl = new FlexControl(iter, this, true, parent, iFlexControl, false);
			}
			catch( Exception exc ){ throw exc; }
		}

		public bool WaitWhileBusy(int timeout)
		{
			try
			{
				// The timeout in milliseconds becomes a count of 100 ms polls, e.g. 250 gives two
				// polls; below 100 Busy is checked once without waiting. An exception returns
				// false.
				timeout /= 100;

				while( base.Busy && timeout > 0 )
				{
					System.Threading.Thread.Sleep(100);
					timeout--;
				}

				return !base.Busy;
			}
			catch{};
			
			return false;
		}
	}
}
