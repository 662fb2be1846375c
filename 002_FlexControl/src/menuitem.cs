/*
 * Builds a tree of FlexMenuItem objects from nested menuitem elements and turns it into WinForms
 * MenuItem objects. Each FlexMenuItem is a hidden Control that carries a FlexControl.
 * CreateMenuItemLinkList walks the tree depth first and wraps each item in a MenuItemLink that
 * keeps a reference back, so a click handler can reach the FlexMenuItem from its sender.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml.XPath;

using FlexXML;

namespace FlexControl
{
	/// <summary>
	/// Summary description for MenuItemLink.
	/// </summary>
	public class MenuItemLink : MenuItem 
	{
		public FlexMenuItem m_flexMenuItem= null;

		public MenuItemLink(FlexMenuItem flexMenuItem,
			EventHandler eventHandler,
			MenuItem[] list) 
		: base(MenuMerge.Add, 0, Shortcut.None, flexMenuItem.Text, eventHandler, null, null, list)
		{
			this.m_flexMenuItem= flexMenuItem;
		}
	}

	/// <summary>
	/// Summary description for FlexMenuItem.
	/// </summary>
	public class FlexMenuItem : Control
	{
		private FlexControl m_menuParent;

		public FlexControl MenuParent 
		{ 
			// Returns the interface's LastMouseRight control.
			get { return this.FlexControl.IFlexControl.LastMouseRight; }
		}

		private FlexControl m_flexControl= null;
		public FlexControl FlexControl 
		{ 
			get { return this.m_flexControl; }
			set { ; }
		}

		private FlexMenuItemList m_items= null;
		public FlexMenuItemList Items 
		{ 
			get { return this.m_items; }
			set { ; }
		}

		public FlexMenuItem(XPathNodeIterator iter, 
			FlexControl parent,
			FlexControl menuParent)
		{
			this.Visible= false;

			this.m_menuParent= menuParent;

			this.m_flexControl= new FlexControl(iter, this, true, parent, parent.IFlexControl, false);

			// Children are read from this item's own menuitem elements with the same parent and
			// menu parent.
			this.m_items= new FlexMenuItemList(iter, parent, menuParent);
		}
	}

	/// <summary>
	/// Summary description for FlexMenuItemList.
	/// </summary>
	public class FlexMenuItemList : ArrayList
	{
		public FlexMenuItemList(XPathNodeIterator iter,
			FlexControl parent, FlexControl menuParent)
		{
			try
			{
				FlexMenuItem flexMenuItem;

				XPathNodeIterator iterMenuItem= iter.Current.Select("menuitem");
				while(iterMenuItem.MoveNext()) 
				{
					flexMenuItem= new FlexMenuItem(iterMenuItem, parent, menuParent);
					this.Add(flexMenuItem);
				}
			}
			catch(Exception e)
			{
				throw e;
			}
		}

		public MenuItemLink[] CreateMenuItemLinkList(EventHandler eventHandler)
		{
			try
			{
				ArrayList list= new ArrayList();

				MenuItemLink menuItemLink= null;
				MenuItem[] childList;
				foreach(FlexMenuItem flexMenuItem in this)
				{
					childList= (MenuItem[])flexMenuItem.Items.CreateMenuItemLinkList(eventHandler);
					menuItemLink= new MenuItemLink(flexMenuItem, eventHandler, childList);
					list.Add(menuItemLink);
				}

				// An empty list yields null, which leaf items pass on as their child list.
				if(list.Count != 0) 
				{
					menuItemLink= (MenuItemLink)list[0];
					// The array is built with the first element's type, MenuItemLink, so the cast
					// to MenuItemLink[] holds, and the caller can view it as MenuItem[] through
					// array covariance.
					return (MenuItemLink[])list.ToArray(menuItemLink.GetType());
				}
			}
			catch(Exception e)
			{
				throw e;
			}
			
			return null;
		}
	}
}
