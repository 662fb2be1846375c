using System;
using System.Windows.Forms;
using System.Xml.XPath;

using FlexXML;

namespace FlexControl
{
	/// <summary>
	/// Summary description for FlexLabel.
	/// </summary>
	public class FlexLabel : Label
	{
		/// <summary>
		/// created a FlexControl data-type
		/// </summary>
		private FlexControl m_flexControl = null;

		public FlexLabel(
			XPathNodeIterator iter,
			FlexControl parent,
			IFlexControl iFlexControl)
		{
			try {
				// The FlexControl is created before styling so XML properties apply before the
				// styles change.
				this.m_flexControl= new FlexControl(iter, this, true, parent, iFlexControl, false);

				// Styling, DoubleBuffering, etc.
				this.SetStyle(ControlStyles.UserPaint 
							| ControlStyles.AllPaintingInWmPaint 
							| ControlStyles.DoubleBuffer, 
							true);
				this.UpdateStyles();
			}
			catch(Exception e) {
				throw e;
			}
		}
	}
}
