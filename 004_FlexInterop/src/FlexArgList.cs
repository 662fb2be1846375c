/*
 * Keeps an ordered list of FlexArg entries that are looked up by name with a linear,
 * case-sensitive scan, where the first matching entry wins. Add and the indexer setter update an
 * existing entry in place rather than append a duplicate, so each name appears at most once when
 * entries arrive through them. The owner object is stored for callers and not used by the list
 * itself. CreateFromCommandLineArgs builds a list from name=value strings.
 */
using System;
using System.Collections;

namespace FlexInterop
{
	public class FlexArgList : System.Collections.ArrayList
	{
		private object m_owner;
		public object Owner
		{
			get	{ return m_owner; }
		}
		
		// ---------------------------------------------------------------

		public FlexArgList()
			: base()
		{
			m_owner	= null;
		}

		public FlexArgList( object owner )
			: base()
		{
			m_owner	= owner;
		}

		public FlexArgList( object owner, string argName, string argValue ) 
			: base()
		{ 
			m_owner	= owner; 
			Add( argName, argValue ); 
		}

		public FlexArgList( object owner,
			string argName1,  string argValue1, 
			string argName2,  string argValue2 ) 
			: base()
		{ 
			m_owner	= owner; 
			// If the same name is passed twice, the list keeps one entry holding the later value.
			Add( argName1, argValue1 ); 
			Add( argName2, argValue2 ); 
		}

		public FlexArgList( object owner, 
			string argName1, string argValue1, 
			string argName2, string argValue2, 
			string argName3, string argValue3 ) 
			: base()
		{ 
			m_owner	= owner; 
			Add( argName1, argValue1 ); 
			Add( argName2, argValue2 );
			Add( argName3, argValue3 ); 
		}

		public FlexArgList( object owner, 
			string argName1, string argValue1, 
			string argName2, string argValue2, 
			string argName3, string argValue3,
			string argName4, string argValue4 ) 
			: base()
		{ 
			m_owner	= owner; 
			Add( argName1, argValue1 ); 
			Add( argName2, argValue2 );
			Add( argName3, argValue3 );
			Add( argName4, argValue4 ); 
		}

		// ---------------------------------------------------------------

		/// <summary>
		/// Adds an argument to the argument list. If the argument already exists, it is resused.
		/// </summary>
		public FlexArg Add( string argName, string argValue )
		{
			// if this arg already, exists, return it.
			foreach( FlexArg arg in this )
			{
				if ( argName == arg.Name )
				{
					// Only Value is replaced; a ValueOut set earlier on this argument is kept.
					arg.Value = argValue;
					return arg; 
				}
			}

			// add the new arg
			FlexArg flexArg = new FlexArg( argName, argValue );
			if ( flexArg != null )
			{
				base.Add( flexArg );
			}

			return flexArg;
		}
 
		public FlexArg GetArg( string argName )
		{
			foreach( FlexArg arg in this )
			{
				if ( argName == arg.Name )
				{
					return arg; 
				}
			}
			return null;
		}

		/// <summary>
		/// A missing name and an argument whose value is null both return null, so callers cannot
		/// tell them apart.
		/// </summary>
		public string GetArgValue( string argName )
		{
			foreach( FlexArg arg in this )
			{
				if ( argName == arg.Name )
				{
					return arg.Value; 
				}
			}

			return null;
		}

		public string GetArgValueOut( string argName )
		{
			foreach( FlexArg arg in this )
			{
				if ( argName == arg.Name )
				{
					return arg.ValueOut; 
				}
			}
			return null;
		}

		public string this[string argName]
		{
			get
			{
				try
				{
					foreach( FlexArg arg in this )
					{
						if (argName == arg.Name)
						{
							return arg.Value;
						}
					}
					return null;
				}
				catch ( Exception e )
				{
					return null;
				}
			}
			set
			{
				try
				{
					foreach( FlexArg arg in this )
					{
						if (argName == arg.Name)
						{
							arg.Value = value;
							return;
						}
					}
					// Add scans the list again before appending; it finds no match here, so it
					// appends a new entry.
					Add( argName, value );
				}
				catch ( Exception e )
				{
				}
			}
		}

		public static FlexArgList CreateFromCommandLineArgs( string [] commandLineArgs )
		{
			FlexArgList argList = new FlexArgList();

			if ( commandLineArgs != null && commandLineArgs.Length > 0 )
			{
				foreach( string commandLineArg in commandLineArgs )
				{
					char [] charSeperator = new char[] { '=' };
					// Empty pieces are dropped, so "a==b" becomes a and b. "=x" yields one part
					// and "a=b=c" yields three, and both are skipped. A later repeat of a name
					// overwrites the earlier value through Add.
					string [] argParts = commandLineArg.Split( charSeperator, System.StringSplitOptions.RemoveEmptyEntries );
					if ( argParts != null && argParts.Length == 2 )
					{
						argList.Add( argParts[0], argParts[1] );
					}
				}
			}

			return argList;
		}
	}
}
