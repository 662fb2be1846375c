/*
 * Holds variables as FlexValue entries with the element 'variable', looked up by name. A lookup
 * creates a variable with a null value when none exists, so reading, setting or copying an unknown
 * name adds it. Variables may be linked to a FlexValueConfig, and values can be copied in either
 * direction between the two.
 */
using System;
using System.Windows.Forms;
using System.Xml.XPath;
using Microsoft.Win32;

using FlexInterop;
using FlexXML;

namespace FlexControl
{
	public class FlexVariableList : FlexValueList
	{
		/// <summary>
		/// Both get and set go through Find, so even reading an unknown name adds an empty
		/// variable.
		/// </summary>
		public string this[string name]  
		{   
			get { try{ FlexValue flexValue = Find(name, null);  if( flexValue == null ) return null; else return flexValue.Value; } catch( Exception exc ){ throw exc; } }  
			set { try{ FlexValue flexValue = Find(name, null);  if( flexValue == null ) return; else flexValue.Value = value; } catch( Exception exc ){ throw exc; } }  
		}

		/// <summary>
		/// Links the variable and its config both ways; the config's FlexValue setter also copies
		/// the variable's value, which is val here.
		/// </summary>
		public FlexValue Add(string name, string val, FlexValueConfig config, FlexTracing flexTracing)
		{
			try
			{
				FlexValue flexValue = new FlexValue(flexTracing, "variable", name, val, null);

				flexValue.FlexValueConfig = config;

				if( config != null )
					config.FlexValue = flexValue;

				Add(flexValue);

				return flexValue;
			}
			catch( Exception exc ){ throw exc; }
		}

		/// <summary>
		/// Never returns a null result: a miss appends a new variable with the given tracing and
		/// returns it.
		/// </summary>
		public FlexValue Find(string name, FlexTracing flexTracing)
		{
			try
			{
				if( Count == 0 )
					return Add(name, null, null, flexTracing);	// auto add variable

				foreach( FlexValue flexValue in this )
				{
					if( "variable" == flexValue.Element && name == flexValue.Name )
						return flexValue;
				}

				return Add(name, null, null, flexTracing);	// auto add variable
			}
			catch( Exception exc ){ throw exc; }
		}

		/// <summary>
		/// Unlike the base version, names missing here are added before their value is copied.
		/// </summary>
		public void SetValues(FlexValueList flexValueList, FlexTracing flexTracing)
		{
			foreach( FlexValue flexValue in flexValueList )
			{
				FlexValue found;

				if( (found = Find(flexValue.Name, flexTracing)) != null )
					found.Value = flexValue.Value;
			}
		}

		public void ApplyVariableValues2ConfigValues()
		{
			foreach( FlexValue flexValue in this )
			{
				if( flexValue.FlexValueConfig != null )
					flexValue.FlexValueConfig.Value  = flexValue.Value;
			}
		}

		public void ApplyConfigValues2VariableValues()
		{
			foreach( FlexValue flexValue in this )
			{
				if( flexValue.FlexValueConfig != null )
					flexValue.Value = flexValue.FlexValueConfig.Value;
			}
		}
	}
}
