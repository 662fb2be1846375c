/*
 * Keeps the ordered list of FlexField column definitions for a FlexDataGridView, read from the
 * field children of an XML node.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml.XPath;

using FlexXML;

namespace FlexControl
{
	/// <summary>
	/// Summary description for FlexRow.
	/// </summary>
	public class FlexRow
	{
		public const string XPATH_FIELD = "field";
		public const string XPATH_ROW = "row";

		private FlexDataGridView m_flexDataGridView;

		private ArrayList m_fieldList;
		public ArrayList FieldList 
		{ 
			get { return this.m_fieldList; }
		}

		public FlexRow(FlexDataGridView flexDataGridView)
		{
			try
			{
				this.m_flexDataGridView = flexDataGridView;
				// FieldList stays null until Load is called.
				this.m_fieldList= null;
			}
			catch(Exception e)
			{
				this.m_flexDataGridView.FlexControl.IFlexControl.OnError(this.m_flexDataGridView.FlexControl, e);
			}
		}

		/// <summary>
		/// Replaces the list with a new one built from every field child in document order. Returns
		/// true even when reading fails; the error goes to the grid's OnError.
		/// </summary>
		public bool Load(XPathNodeIterator iter)
		{
			try
			{
                XPathNodeIterator iterField = iter.Current.Select(XPATH_FIELD);
				this.m_fieldList= new ArrayList();
				while(iterField.MoveNext())
				{
					FlexField field= new FlexField(this.m_flexDataGridView, iterField);
					this.m_fieldList.Add(field);
				}
			}
			catch(Exception e)
			{
				this.m_flexDataGridView.FlexControl.IFlexControl.OnError(this.m_flexDataGridView.FlexControl, e);
			}

			return true;
		}
	}
}
