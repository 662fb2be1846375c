/*
 * Wraps a Windows Forms track bar so that it is set up from an XML node through a FlexControl,
 * with automatic sizing switched off, and reports each change of its value as a 'valuechanged'
 * event with logging on.
 */
using System;
using System.Windows.Forms;
using System.Xml.XPath;
using Microsoft.Win32;

using FlexInterop;
using FlexXML;

namespace FlexControl
{
	public class FlexTrackBar : TrackBar
	{
		// private variables

		private FlexControl	m_flexControl;		// the link to the common flex controls attributes		

		// propertyies

		public	FlexControl	FlexControl					{ get { return m_flexControl; }			set { } }

		// constructors

		public FlexTrackBar(XPathNodeIterator iter, FlexControl parent, IFlexControl iFlexControl)
		{
			try
			{
				m_flexControl = new FlexControl(iter, this, true, parent, iFlexControl, false);
				base.AutoSize = false;
				ValueChanged += new EventHandler(trackBar_ValueChanged);
			}
			catch( Exception exc ) { throw exc; }
		}

		private void trackBar_ValueChanged(object sender, System.EventArgs e)
		{
			m_flexControl.HandleEvent(null, "valuechanged", null, "Value changed", true);
		}
	}
}
