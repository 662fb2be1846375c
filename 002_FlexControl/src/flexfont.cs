/*
 * Builds a System.Drawing Font from a font element. The family and size attributes pass through
 * FlexControl.DeFormat, and four boolean attributes add style flags. Name is read the same way but
 * plays no part in the Font.
 */
using System;
using System.Drawing;
using System.Xml.XPath;

using FlexXML;

namespace FlexControl
{
	/// <summary>
	/// Summary description for FlexFont.
	/// </summary>
	public class FlexFont
	{
		// FlexName
		private string m_name;
		public string Name 
		{ 
			get { return this.m_name; }
			set { ; }
		}

		// FlexFamily
		private string m_family;
		public string Family 
		{ 
			get { return this.m_family; }
			set { ; }
		}

		// flexFont
		private Font m_font;
		public Font Font 
		{ 
			get { return this.m_font; }
			set { ; }
		}

		private FontStyle m_style;

		private IFlexControl m_iFlexControl;

		public FlexFont(XPathNodeIterator iter, IFlexControl iFlexControl)
		{
			try
			{
				this.m_iFlexControl= iFlexControl;

				this.m_name= FlexControl.DeFormat(
					this.m_iFlexControl, 
					null,
					FlexXML.FlexXML.GetAttributeString(iter, "name", null));

				this.m_family= FlexControl.DeFormat(
					this.m_iFlexControl, 
					null,
					FlexXML.FlexXML.GetAttributeString(iter, "family", "Arial"));

				// Flags are ORed onto Regular, so bold and italic both set to true give Bold |
				// Italic.
				this.m_style= FontStyle.Regular;
				if(FlexXML.FlexXML.GetAttributeBool(iter, "bold", false))
				{
					this.m_style |= FontStyle.Bold;
				}
				if(FlexXML.FlexXML.GetAttributeBool(iter, "italic", false))
				{
					this.m_style |= FontStyle.Italic;
				}
				if(FlexXML.FlexXML.GetAttributeBool(iter, "underline", false))
				{
					this.m_style |= FontStyle.Underline;
				}
				if(FlexXML.FlexXML.GetAttributeBool(iter, "strikeout", false))
				{
					this.m_style |= FontStyle.Strikeout;
				}

				// With neither attribute present the result is 12 point Arial; this Font
				// constructor measures size in points.
				string size= FlexControl.DeFormat(
					this.m_iFlexControl, 
					null,
					FlexXML.FlexXML.GetAttributeString(iter, "size", "12"));
					
				// The size is parsed with the invariant culture, so "10.5" reads the same
				// whatever the system's decimal separator. Any failure is rethrown.
				this.m_font= new Font(this.m_family, 
					float.Parse(size, System.Globalization.CultureInfo.InvariantCulture), 
					this.m_style);
			}
			catch(Exception e) 
			{
				throw e;
			}
		}
	}
}
