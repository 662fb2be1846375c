/*
 * Lists the field kinds, each fixed to an integer code from zero to seven.
 */
using System.Windows.Forms;
using System.Xml.XPath;

using FlexXML;

namespace FlexControl
{
	public enum FIELD_TYPE
	{
		BUTTON		= 0,
		TEXTBOX		= 1,
		LABEL		= 2,
		CHECKBOX	= 3,
		COMBOBOX	= 4,
		LINK		= 5,
		IMAGE		= 6,
		DATETIME	= 7,
	}
}
