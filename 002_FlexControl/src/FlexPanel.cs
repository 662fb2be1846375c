using System;
using System.Windows.Forms;
using System.Xml.XPath;

using FlexControl;

namespace FlexControl
{
  /// <summary>
  /// Panel whose layout and behaviour come from its XML node through the wrapped FlexControl.
  /// </summary>
  public class FlexPanel : Panel
  {
    private FlexControl m_flexControl;

		public FlexControl FlexControl
		{
			get 
			{
				return m_flexControl;
			}
			// Empty setter: the FlexControl is fixed at construction and assignments are ignored.
			set
			{
			}
		}
   
    public FlexPanel(XPathNodeIterator iter, FlexControl parent, IFlexControl iFlexControl )
    {
			try 
			{
				// Created before the paint styles are set, so the XML applies to a control with
				// default styles.
				m_flexControl = new FlexControl(iter, this, true, parent, iFlexControl, false);
				//Optimise ReDraw by telling Windows we are doing the painting - else we get flashing during animation
				// that is especially noticible when Windows switches between high colour and true colour displays
				this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true); 
				this.UpdateStyles();   
			}
			catch (Exception ex)
			{
				throw ex;
			}
    }
  }
}
