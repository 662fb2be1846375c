using System;
using System.Xml.XPath;
using FlexControl;

namespace FlexGUI
{
	/// <summary>
	/// The user settings of FlexGUI: categories, the settings dialog, saving and loading.
	/// </summary>
	public partial class FlexGUI
	{
		private void ReadUserConfigSection(XPathNodeIterator iter)
		{
		}

		private void UserConfigLoad()
		{
		}

		public bool UserConfigShow(string category, bool b)
		{
			return false;
		}

		public bool UserConfigSave()
		{
			return false;
		}
	}
}
