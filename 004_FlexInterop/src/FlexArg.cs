/*
 * Holds one named argument with an input value and a separate output value. It also converts
 * between argument strings and typed values for a fixed set of primitive types: ResolveType parses
 * and EnsolveType formats. A bool therefore round-trips through the "true"/"false" constants, and
 * both methods return null instead of throwing.
 */
using System;
using System.Globalization;


namespace FlexInterop
{
	public class FlexArg
	{
		/// <summary>
		/// ResolveType matches boolean text exactly and case-sensitively, so "True" or "1" read as
		/// false.
		/// </summary>
		public const string	ARG_VALUE_TRUE	= "true";
		public const string ARG_VALUE_FALSE = "false";

		private	string		m_argName;
		private	string 		m_argValue;
		private	string 		m_argValueOut;

		//----------------------------------------------------------------

		public string	Name
		{
			get	{ return m_argName; }
		}

		public string	Value
		{
			get { return m_argValue; }
			set { m_argValue = value; }
		}

		public string	ValueOut
		{
			get { return m_argValueOut; }
			set { m_argValueOut = value; }
		}
			
		//----------------------------------------------------------------
		
		public FlexArg( string argName, string argValue )
		{		
			m_argName	= argName;
			m_argValue	= argValue;
			// ValueOut starts null and is set only by callers. The list's Add leaves it untouched
			// when it reuses an existing argument.
			m_argValueOut	= null;
		}
 
		/// <summary>
		/// Only Double and Single use the given culture's number format. A failed parse or an
		/// unlisted type yields null; for example, "3.5" requested as Int32 gives null.
		/// </summary>
		public static object ResolveType( string name, Type type, CultureInfo cultureInfo )
		{
			try
			{
				if ( type == typeof(System.String) )
				{
					return name;
				}
				else if ( type == typeof(System.Int32) ) 
				{
					return int.Parse( name );
				}
				else if ( type == typeof(System.UInt32) ) 
				{
					return uint.Parse( name );
				}			
				else if ( type == typeof(System.Int64) ) 
				{
					return long.Parse( name );
				}
				else if ( type == typeof(System.UInt64) ) 
				{
					return ulong.Parse( name );
				}				
				else if ( type == typeof(System.Double) )
				{
					return double.Parse( name, cultureInfo.NumberFormat );				
				}
				else if ( type == typeof(System.Single) )
				{
					return float.Parse( name, cultureInfo.NumberFormat );				
				}
				else if ( type == typeof(System.Byte) ) 
				{
					return byte.Parse( name );
				}
				else if ( type == typeof(System.Boolean) ) 
				{
					return ( name == FlexArg.ARG_VALUE_TRUE ? true:false );
				}
			}
			catch ( Exception e )
			{
			}
			return null;
		}
	
		public static string EnsolveType( object value, Type type, CultureInfo cultureInfo )
		{
			try
			{
				if ( value == null )
					return null;

				// When the type is String but the value is not a string, the cast fails and the
				// method returns null.
				if ( type == typeof(System.String) )
				{
					return (string)value;
				}
				else if ( type == typeof(System.Boolean) ) 
				{
					return ( (bool) value ? FlexArg.ARG_VALUE_TRUE : FlexArg.ARG_VALUE_FALSE );
				}
				else
				{
					return value.ToString();
				}
			}
			catch ( Exception e )
			{
			}

			return null;
		}
	}
}
