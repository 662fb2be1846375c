/*
 * Builds a WinForms context menu from an XML node and forwards item clicks to the script layer.
 * The constructor wraps the menu in its own FlexControl and adds the node's items through
 * Initialize. It then calls Initialize again for each "include" child through ProcessIncludes, so
 * included items follow the node's own. A click is handled by the clicked item's own FlexControl
 * as a "click" event.
 */
using System;
using System.Windows.Forms;
using System.Xml.XPath;

using FlexControl;

namespace FlexControl
{
	public class FlexMenu : ContextMenu
  {
    private FlexControl m_flexControl;
		private FlexControl m_parent;

    public FlexMenu(XPathNodeIterator iter, FlexControl parent ) 
    {
			try 
			{
        m_parent = parent;
				// No WinForms control is passed. This FlexControl only serves as the parent for
				// the items created in Initialize.
				m_flexControl = new FlexControl(iter, null, true, parent, parent.IFlexControl, false );
      
				Initialize(iter);
      
        XPathNodeIterator inc = iter.Current.Select("include");
        while(inc.MoveNext()) 
        {
          // Each include calls Initialize, so its items are added to the same MenuItems list.
          parent.IFlexControl.ProcessIncludes(inc,new IncludeDelegate(Initialize),"gui");
        }
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }
    
    private void Initialize(XPathNodeIterator iter) 
    {
      MenuItemLink[] mm_menu;
     
      try
      {
        FlexMenuItemList mm_list;
  
        mm_list = new FlexMenuItemList(iter, m_flexControl, m_parent);
        if( mm_list != null )
        {
          mm_menu = mm_list.CreateMenuItemLinkList(new EventHandler(this.mni_Click));
          if( mm_menu != null )
          {
            this.MenuItems.AddRange( mm_menu );
          }
        }
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }
		public FlexControl Parent
    {
      get 
      {
        return m_parent;
      }
      set
      {
      }
    }
    
    
    private void mni_Click(object sender, EventArgs e)
    {
			try 
			{
      	// Only MenuItemLink objects from Initialize get this handler, so the cast matches the
      	// sender.
      	FlexControl controlSender = ((MenuItemLink) sender).m_flexMenuItem.FlexControl;
        controlSender.HandleEvent( e, "click", null, "Menu item is clicked.", true );
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }
  }
}
