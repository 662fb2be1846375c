/*
 * A Windows Forms button that, on construction, creates a FlexControl from the XML node under the
 * iterator, with this button as its owner, and then turns on double-buffered user painting. The
 * helper stays in a private field, and the FlexControl property returns it.
 */
using System;
using System.Windows.Forms;
using System.Xml.XPath;

namespace FlexControl
{
	public class FlexButton : System.Windows.Forms.Button
	{
		#region Private Attributes
		private FlexControl m_flexControl;
		#endregion //Private Attributes


		#region Public Properties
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
		#endregion //Public Properties


		#region Constructors
		public FlexButton(XPathNodeIterator iter, FlexControl parent, IFlexControl iFlexControl)
			: base()
		{
			try
			{
				// The helper is built before any style change, from the caller's iterator, parent
				// and interface.
				m_flexControl = new FlexControl(iter, this, true, parent, iFlexControl, false);

				// These three flags make the control paint itself in one WM_PAINT pass into an
				// off-screen buffer, which reduces flicker; UpdateStyles applies them.
				this.SetStyle(
					ControlStyles.UserPaint |
					ControlStyles.AllPaintingInWmPaint |
					ControlStyles.DoubleBuffer, true);

				this.UpdateStyles();
			}
			catch (Exception exp)
			{
				throw exp;
			}
		}
		#endregion //Constructors
	} //FlexButton
}
