using System;
using System.Windows.Forms;
using System.Xml.XPath;

using FlexControl;

namespace FlexControl
{
  public class FlexRadioButton : RadioButton
  {
    private FlexControl m_flexControl;

    /// <summary>
    /// The FlexControl wraps this button, so XML attributes and events apply to it; paint styles
    /// are set afterwards.
    /// </summary>
    public FlexRadioButton(XPathNodeIterator iter, FlexControl parent, IFlexControl iFlexControl )
    {
			try 
			{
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
