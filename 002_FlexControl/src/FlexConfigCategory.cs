/*
 * Holds named display categories, each with colors, a size and a name-column width, in an
 * ArrayList that is searched by name. The entry whose name is null or empty acts as the default.
 */
using System.Collections;
using System.Windows.Forms;
using System.Xml.XPath;
using Microsoft.Win32;
using System.Drawing;

using FlexInterop;
using FlexXML;

namespace FlexControl
{
	/// <summary>
	/// Immutable after construction: every value is set once in the constructor and exposed
	/// read-only.
	/// </summary>
	public class FlexConfigCategory
	{
		private string		m_name;
		private string		m_text;
		private Color		m_backColor;
		private Color		m_foreColor;
		private int			m_width;
		private int			m_height;
		private int			m_nameWidth;

		public string Name										{ get { return m_name; } }
		public string Text										{ get { return m_text; } }
		public Color BackColor									{ get { return m_backColor; } }
		public Color ForeColor									{ get { return m_foreColor; } }
		public int Width										{ get { return m_width; } }
		public int Height										{ get { return m_height; } }
		public int NameWidth									{ get { return m_nameWidth; } }

		public FlexConfigCategory(string name, string text, Color colorBackground, Color colorForeground, int width, int height, int nameWidth)
		{
			m_name        = name;
			m_text        = text;
			m_backColor   = colorBackground;
			m_foreColor   = colorForeground;
			m_width       = width;
			m_height      = height;
			m_nameWidth   = nameWidth;
		}
	}

	public class FlexConfigCategoryList : ArrayList
	{
		/// <summary>
		/// Wraps the values in a new category and appends it; duplicate names are accepted, and
		/// lookups then see only the first.
		/// </summary>
		public void Add(string name, string text, Color colorBackground, Color colorForeground, int width, int height, int nameWidth)
		{
			base.Add(new FlexConfigCategory(name, text, colorBackground, colorForeground, width, height, nameWidth));

		}

		/// <summary>
		/// Linear search with string equality that returns the first match or null; a null argument
		/// matches an entry with a null name.
		/// </summary>
		public FlexConfigCategory GetCategory(string category)
		{
			foreach( FlexConfigCategory iter in this )
			{
				if( category == iter.Name )
					return iter;
			}

			return null;
		}

		/// <summary>
		/// Treats null and empty names alike and returns the first such entry, or null if every
		/// entry has a name.
		/// </summary>
		public FlexConfigCategory GetDefaultCategory()
		{
			foreach( FlexConfigCategory iter in this )
			{
				if( iter.Name == null || "" == iter.Name )
					return iter;
			}

			return null;
		}
	}
}
