/*
 * A Windows Forms check box that creates a FlexControl from the XML node under the iterator, with
 * itself as owner, and then enables double-buffered user painting; unlike the button it exposes no
 * property for the helper.
 */
using System;
using System.Windows.Forms;
using System.Xml.XPath;

namespace FlexControl
{
	public class FlexCheckBox : System.Windows.Forms.CheckBox
	{
		#region Private Attributes
		private FlexControl m_flexControl;
		#endregion //Private Attributes


		#region Constructors
		public FlexCheckBox(XPathNodeIterator iter, FlexControl parent, IFlexControl iFlexControl)
			: base()
		{
			try
			{
				m_flexControl = new FlexControl(iter, this, true, parent, iFlexControl, false);

				// UserPaint, AllPaintingInWmPaint and DoubleBuffer together draw off-screen in one
				// paint pass; UpdateStyles then applies them.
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
	} //FlexCheckBox
}
