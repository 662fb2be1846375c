/*
 * Builds a WinForms main menu bar from an XML node and forwards menu clicks to the script layer.
 * The constructor wraps the menu in its own FlexControl and adds the node's items through
 * Initialize. It then runs Initialize again for each "include" child through ProcessIncludes, so
 * included items are appended after the node's own. A click is routed to the clicked item's own
 * FlexControl as a "click" event, not to the menu's FlexControl.
 */
using System;
using System.Windows.Forms;
using System.Xml.XPath;

using FlexControl;

namespace FlexControl
{
  public class FlexMainMenu : MainMenu
  {
    private FlexControl m_flexControl;
		private FlexControl m_parent;

    public FlexMainMenu(XPathNodeIterator iter, FlexControl parent ) 
    {
			try 
      {
        m_parent = parent;
     	  // No WinForms control is passed here. The menu keeps this FlexControl only so that
     	  // FlexMenuItemList can hang the items under it.
     	  m_flexControl = new FlexControl(iter, null, true, parent, parent.IFlexControl, false );
      
        Initialize(iter);
      
        XPathNodeIterator inc = iter.Current.Select("include");
        while(inc.MoveNext()) 
        {
          // Initialize is the callback here, so each include appends to the same MenuItems
          // collection.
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
  
        mm_list = new FlexMenuItemList(iter, m_flexControl,m_parent);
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
      	// The sender is always one of the MenuItemLink objects built in Initialize, because only
      	// those get this handler.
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
