/*
 * Holds one grid column definition: name, header text, relative width, type and a list of choices.
 * These are read from a field element's attributes and data children or passed in directly.
 * FlexDataGridView turns each definition into a column and uses Name as the key for XML attributes
 * and event arguments.
 */
using System;
using System.Collections;
using System.Xml.XPath;

using FlexXML;

namespace FlexControl
{
	/// <summary>
	/// Summary description for FlexField.
	/// </summary>
	public class FlexField
	{
		private FlexDataGridView m_flexDataGridView;

		private string m_name;
		public string Name 
		{ 
			get { return this.m_name; }
		}

		private string m_text;
		public string Text 
		{ 
			get { return this.m_text; }
		}

	    private FIELD_TYPE m_type;
		public FIELD_TYPE Type 
		{ 
			get { return this.m_type; }
		}

		private ArrayList m_dataList;
		public ArrayList DataList 
		{ 
			get { return this.m_dataList; }
		}

		private int m_width;
		public int Width 
		{ 
			get { return this.m_width; }
		}

		/// <summary>
		/// Missing attributes fall back to NoName, NoText, a width of 100 and type textbox. Errors
		/// are reported through the grid's FlexControl, which must already be set.
		/// </summary>
		public FlexField(FlexDataGridView flexDataGridView, XPathNodeIterator iterField)
		{
			this.m_flexDataGridView = flexDataGridView;

			try
			{
				this.m_name= FlexXML.FlexXML.GetAttributeString(iterField, "name", "NoName");

				this.m_text= FlexXML.FlexXML.GetAttributeString(iterField, "text", "NoText");

				this.m_width= FlexXML.FlexXML.GetAttributeInt(iterField, "width", 100);

				string s= FlexXML.FlexXML.GetAttributeString(iterField, "type", "textbox");
				// Only button, textbox, label, checkbox and combobox are recognised; any other
				// text leaves m_type at the enum's default value, so image, link and datetime come
				// only from the other constructor.
				switch(s)
				{
					case "button":
						this.m_type= FIELD_TYPE.BUTTON;
						break;

					case "textbox":
						this.m_type= FIELD_TYPE.TEXTBOX;
						break;

					case "label":
						this.m_type= FIELD_TYPE.LABEL;
						break;

					case "checkbox":
						this.m_type= FIELD_TYPE.CHECKBOX;
						break;

					case "combobox":
						this.m_type= FIELD_TYPE.COMBOBOX;
						break;
				}

				this.m_dataList= new ArrayList();
				// The text of each data child becomes one entry, used as the items of a combobox
				// column.
				XPathNodeIterator iterData= iterField.Current.Select("data");
				while(iterData.MoveNext())
				{
					this.m_dataList.Add(iterData.Current.Value);
				}
			}
			catch(Exception e)
			{
				this.m_flexDataGridView.FlexControl.IFlexControl.OnError(this.m_flexDataGridView.FlexControl, e);
			}
		}

		public FlexField(
			FlexDataGridView flexDataGridView,
			string name, 
			string text, 
			int width, 
			FIELD_TYPE type,  
			ArrayList dataList)
		{
			this.m_flexDataGridView= flexDataGridView;

			try
			{
				this.m_name= name;
				this.m_text= text;
				this.m_width= width;
				this.m_type= type;
				this.m_dataList= dataList;
			}
			catch(Exception e)
			{
				this.m_flexDataGridView.FlexControl.IFlexControl.OnError(this.m_flexDataGridView.FlexControl, e);
			}
		}
	}
}
