using System;
using System.Windows.Forms;
using System.Xml.XPath;

using FlexControl;

namespace FlexControl
{
  public class FlexTabControl : TabControl
  {
    private FlexControl m_flexControl;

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

    /// <summary>
    /// Tab control built from XML; the FlexControl is created first, then the custom paint styles
    /// are set.
    /// </summary>
    public FlexTabControl(XPathNodeIterator iter, FlexControl parent, IFlexControl iFlexControl)
    {
      try
      {
        m_flexControl = new FlexControl(iter, this, true, parent, iFlexControl, false);
	    
        //Optimise ReDraw by telling Windows we are doing the painting - else we get flashing during animation
        // that is especially noticible when Windows switches between high colour and true colour displays
        this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true); 
        this.UpdateStyles();
        
        // Read with a default of "standard", but the value is never used after this line.
        string flatstyle = FlexXML.FlexXML.GetAttributeString(iter, "flatstyle", "standard");
     }

     catch(Exception ex)
     {
       throw ex;
     }
   }
  }
}
