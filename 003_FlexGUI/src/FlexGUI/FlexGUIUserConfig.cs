using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using FlexControl;

namespace FlexGUI
{
	/// <summary>
	/// The user settings of FlexGUI: categories, the settings dialog, saving and loading.
	/// </summary>
	public partial class FlexGUI
	{
		private FlexConfigCategoryList m_configCategoryList = new FlexConfigCategoryList();
		private string m_userConfigFile;

		/// <summary>
		/// &lt;userconfig file="..."&gt; names the file the settings are saved in; each
		/// &lt;category name text backcolor forecolor width height namewidth/&gt; child is the layout
		/// of the settings dialog of that category. A category without a name serves every other one.
		/// </summary>
		private void ReadUserConfigSection(XPathNodeIterator iter)
		{
			string file = FlexControl.FlexControl.DeFormat(this, null, FlexXML.FlexXML.GetAttributeString(iter, FlexControl.FlexControl.XPATH_FILE, null));
			if(file != null)
			{
				// Kept as a full path: the working directory may change while the program runs.
				m_userConfigFile = Path.GetFullPath(file);
			}
			XPathNodeIterator child = iter.Current.Select(FlexControl.FlexControl.XPATH_CATEGORY);
			while(child.MoveNext())
			{
				m_configCategoryList.Add(FlexXML.FlexXML.GetAttributeString(child, FlexControl.FlexControl.XPATH_NAME, null),
					FlexXML.FlexXML.GetAttributeString(child, FlexControl.FlexControl.XPATH_TEXT, "Settings"),
					ReadColor(child, FlexControl.FlexControl.XPATH_BACKCOLOR, Color.White),
					ReadColor(child, FlexControl.FlexControl.XPATH_FORECOLOR, Color.Black),
					FlexXML.FlexXML.GetAttributeInt(child, FlexControl.FlexControl.XPATH_WIDTH, 600),
					FlexXML.FlexXML.GetAttributeInt(child, FlexControl.FlexControl.XPATH_HEIGHT, 400),
					FlexXML.FlexXML.GetAttributeInt(child, FlexControl.FlexControl.XPATH_NAMEWIDTH, 200));
			}
		}

		/// <summary>
		/// A hex ARGB attribute such as "FF102030".
		/// </summary>
		private static Color ReadColor(XPathNodeIterator iter, string name, Color def)
		{
			string val = FlexXML.FlexXML.GetAttributeString(iter, name, null);
			return (val != null) ? Color.FromArgb(int.Parse(val, NumberStyles.HexNumber)) : def;
		}

		/// <summary>
		/// The saved values replace the initial values of their settings; a name that is no longer
		/// a setting is skipped, and a missing file is a first start.
		/// </summary>
		private void UserConfigLoad()
		{
			if(m_userConfigFile == null || !File.Exists(m_userConfigFile))
			{
				return;
			}
			try
			{
				XPathNodeIterator iter = new XPathDocument(m_userConfigFile).CreateNavigator().Select(FlexControl.FlexControl.XPATH_USERCONFIG + "/" + FlexControl.FlexControl.XPATH_VARIABLE);
				while(iter.MoveNext())
				{
					FlexValue variable = m_variableList.Find(FlexControl.FlexControl.XPATH_VARIABLE, FlexXML.FlexXML.GetAttributeString(iter, FlexControl.FlexControl.XPATH_NAME, null));
					if(variable != null && variable.FlexValueConfig != null)
					{
						variable.Value = FlexXML.FlexXML.GetAttributeString(iter, FlexControl.FlexControl.XPATH_VALUE, "");
						variable.FlexValueConfig.Value = variable.Value;
					}
				}
			}
			catch(Exception e)
			{
				OnError(null, "Can't read the user settings file '" + m_userConfigFile + "'. [" + e.Message + "]");
			}
		}

		/// <summary>
		/// Shows the settings of the category (all settings when it is null) in the layout of that
		/// category, or of the category without a name. On OK the accepted values are set to their
		/// variables, traced when b_log, and saved when a file is declared. Returns whether OK was
		/// pressed.
		/// </summary>
		public bool UserConfigShow(string category, bool b_log)
		{
			try
			{
				FlexConfigCategory layout = m_configCategoryList.GetCategory(category);
				if(layout == null)
				{
					layout = m_configCategoryList.GetDefaultCategory();
				}
				if(layout == null)
				{
					layout = new FlexConfigCategory(null, "Settings", Color.White, Color.Black, 600, 400, 200);
				}
				FormFlexConfig form = new FormFlexConfig(this, layout.Text, category, layout.BackColor, layout.BackColor, layout.BackColor, layout.ForeColor,
					layout.Width, layout.Height, layout.NameWidth, null);
				form.ShowDialog();
				if(!form.OK)
				{
					return false;
				}
				foreach(FlexValue variable in m_variableList)
				{
					if(variable.FlexValueConfig != null)
					{
						SetVariable(variable.Name, variable.FlexValueConfig.Value, false, b_log);
					}
				}
				if(m_userConfigFile != null)
				{
					UserConfigSave();
				}
				return true;
			}
			catch(Exception e)
			{
				OnError(null, e);
			}
			return false;
		}

		/// <summary>
		/// Writes the value of every variable that has a setting to the file of the userconfig
		/// section: &lt;userconfig&gt;&lt;variable name="..." value="..."/&gt;...&lt;/userconfig&gt;.
		/// </summary>
		public bool UserConfigSave()
		{
			try
			{
				if(m_userConfigFile == null)
				{
					OnError(null, "The user settings can't be saved: <userconfig> in <global> names no file.");
					return false;
				}
				XmlDocument doc = new XmlDocument();
				doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
				XmlElement root = doc.CreateElement(FlexControl.FlexControl.XPATH_USERCONFIG);
				doc.AppendChild(root);
				foreach(FlexValue variable in m_variableList)
				{
					if(variable.FlexValueConfig != null)
					{
						XmlElement element = doc.CreateElement(FlexControl.FlexControl.XPATH_VARIABLE);
						element.SetAttribute(FlexControl.FlexControl.XPATH_NAME, variable.Name);
						element.SetAttribute(FlexControl.FlexControl.XPATH_VALUE, variable.Value);
						root.AppendChild(element);
					}
				}
				doc.Save(m_userConfigFile);
				return true;
			}
			catch(Exception e)
			{
				OnError(null, e);
			}
			return false;
		}
	}
}
