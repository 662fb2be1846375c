/*
 * Describes a value for display and editing: label text, help, category, control type, current and
 * initial value, and a list of choices. ConfigData keeps the choices as name/data pairs that can
 * be read or set by position or by name. A FlexValueConfig is built either from direct arguments
 * or from an XML node whose attributes give the descriptions and whose data children give the
 * choices, and it can be tied to a FlexValue whose value it copies.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml.XPath;
using Microsoft.Win32;

using FlexInterop;
using FlexXML;

namespace FlexControl
{
	public class ConfigDataItem
	{
		private string m_name;
		private string m_data;

		public	string	Name		{ get { return m_name; }	set { m_name  = value; } }
		public	string	Data		{ get { return m_data; }	set { m_data  = value; } }

		public ConfigDataItem(string name, string data)
		{
			m_name = name;
			m_data = data;
		}

	}
	
	/// <summary>
	/// An ArrayList of ConfigDataItem; the typed indexers below hide the base indexer, so callers
	/// read and write the data strings rather than the items.
	/// </summary>
	public class ConfigData : ArrayList
	{
		public ConfigData()
		{
		}

		public ConfigData(string data)
		{
			Add(data);
		}

		public ConfigData(string name, string data)
		{
			Add(name, data);
		}

		public ConfigData(string[] dataList)
		{
			Add(dataList);
		}

		public ConfigData(string[] nameList, string[] dataList)
		{
			Add(nameList, dataList);
		}

		public string this[int i]  
		{   
			// Returns null for an index outside the list instead of throwing; the setter ignores
			// an index at or past the end.
			get { if( i < 0 || i >= Count ) return null; return ((ConfigDataItem) base[i]).Data; }  
			set { if( i < Count ) ((ConfigDataItem) base[i]).Data = value; }  
		}

		public string this[string name]  
		{   
			// Lookup by name returns the first match's data, or null; the setter updates every
			// item with that name.
			get { foreach( ConfigDataItem configDataItem in this ) if( configDataItem.Name == name ) return configDataItem.Data; return null; } 
			set { foreach( ConfigDataItem configDataItem in this ) if( configDataItem.Name == name ) configDataItem.Data = value; }  
		}

		public ConfigDataItem Add(string name, string data)
		{
			ConfigDataItem configDataItem = new ConfigDataItem(name, data);
			base.Add(configDataItem);
			return configDataItem;
		}

		/// <summary>
		/// Returns false without adding anything when the lengths differ, and false if an exception
		/// is thrown, e.g. for a null array.
		/// </summary>
		public bool Add(string[] nameList, string[] dataList)
		{
			try
			{
				if( dataList.Length != nameList.Length )
					return false;

				for( int i = 0; i < nameList.Length; i++ )
					base.Add(new ConfigDataItem(nameList[i], dataList[i]));
			}
			catch( Exception )
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Uses the same string as name and data, so an entry added this way is found by its own
		/// value.
		/// </summary>
		public ConfigDataItem Add(string data)
		{
			ConfigDataItem configDataItem = new ConfigDataItem(data, data);
			base.Add(configDataItem);
			return configDataItem;
		}

		public bool Add(string[] dataList)
		{
			try
			{
				foreach( string data in dataList )
					base.Add(new ConfigDataItem(data, data));
			}
			catch( Exception )
			{
				return false;
			}

			return true;
		}
	}

	public class FlexValueConfig
	{
		private FlexValue		m_flexValue;
		private string			m_text;				// help string for description
		private string			m_help;				// help string for description
		private string			m_category;			// category for displaying on gui-forms
		private string			m_type;				// technical type, i.e. textbox, combobox, etc.
		private string			m_value;			// current value
		private string			m_initial;			// initial value
		private ConfigData		m_data;				// for example combobox uses this.
		private FlexAttributeList m_flexAttributeList;

		/// <summary>
		/// Assigning a FlexValue also copies its current value into Value; assigning null leaves
		/// Value unchanged.
		/// </summary>
		public	FlexValue		FlexValue			{ get { return m_flexValue; }	set { m_flexValue = value; if( m_flexValue != null )  m_value = m_flexValue.Value; } }
		public	string			Text				{ get { return m_text; }		set { m_text = value; } }
		public	string			Help				{ get { return m_help; }		set { m_help = value; } }
		public	string			Category			{ get { return m_category; }	set { m_category = value; } }
		public	string			Type				{ get { return m_type; }		set { m_type = value; } }
		public	string			Value				{ get { return m_value; }		set { m_value = value; } }
		/// <summary>
		/// Set only by the constructors, so it keeps the value present at creation while Value
		/// changes.
		/// </summary>
		public	string			Initial				{ get { return m_initial; } }
		public	ConfigData		Data				{ get { return m_data; }		set { m_data = value; } }
		public	FlexAttributeList AttributeList		{ get { return m_flexAttributeList; } }

		public FlexValueConfig(string val, string text, string help, string category, 
			           string type, ConfigData data)
		{
			m_flexAttributeList = null;
			m_value    = val;
			m_initial  = val;
			m_text     = text;
			m_help     = help;
			m_category = category;
			m_type     = type;
			m_data     = data;

			// Ensures Data is never null after this constructor, so choices can be added without a
			// check.
			if( m_data == null )
				m_data = new ConfigData();

		}

		public FlexValueConfig(XPathNodeIterator iter, FlexValue flexValue)
		{
			// Built from the same node first, so AttributeList holds every raw attribute,
			// including the ones read into fields below.
			m_flexAttributeList = new FlexAttributeList(iter);

			m_flexValue = flexValue;

			// With no FlexValue, Value and Initial stay null.
			if( flexValue != null )
			{
				m_value     = flexValue.Value;
				m_initial   = flexValue.Value;
			}

			m_text      = FlexXML.FlexXML.GetAttributeString(iter, "text", "No text available");
			m_help      = FlexXML.FlexXML.GetAttributeString(iter, "help", "No help available");
			m_category  = FlexXML.FlexXML.GetAttributeString(iter, "category", "textbox");
			m_type      = FlexXML.FlexXML.GetAttributeString(iter, "type", "textbox");
			m_data      = new ConfigData();

			XPathNodeIterator iter2 = iter.Current.Select("data");

			// Each data child adds one choice: its name attribute as the name and its text content
			// as the data; a child without a name gets a null name.
			while( iter2.MoveNext() )
				m_data.Add(FlexXML.FlexXML.GetAttributeString(iter2, "name", null), iter2.Current.Value);
		}
	}
}
