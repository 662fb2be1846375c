/*
 * Writes tracing records for controls, events, errors, actions, properties, variables, variants
 * and functions as one-line XML elements, configured from the attributes of an XML node. The
 * constructor reads the per-category switches and the event triggers, then opens the log file and
 * writes the header and the opening root element. Dispose writes the closing root element, so it
 * must run for the file to be well-formed. Each Trace method builds its record through
 * ConstructTracing, passes it to an optional ITracing delegate set by SetDelegate, and then raises
 * the matching trigger event through IFlexControl.
 */
using System;
using System.Xml.XPath;
using System.IO;
using FlexInterop;
using FlexXML;
using System.Collections;

namespace FlexControl
{
	public class FlexTracing
	{
		private const string    XPATH_TYPE			= "type";		
		private const string    XPATH_DATE			= "date";		
		private const string    XPATH_TIME			= "time";		
		private const string    XPATH_TITLE			= "title";		
		private const string    XPATH_MSG			= "msg";		
		public  const string    XPATH_USEDATE		= "usedate";		
		public  const string    XPATH_USETIME		= "usetime";		
		
		private IFlexControl	m_iFlexControl;
		private bool			m_b_control;
		private bool			m_b_event;
		private bool			m_b_error;
		private bool			m_b_action;
		private bool			m_b_property;
		private bool			m_b_variable;
		private bool			m_b_variant;
		private bool			m_b_function;
		private bool			m_b_date;
		private bool			m_b_time;
		private StreamWriter	m_sw;
		private ITracing		m_iTracing;
		/// <summary>
		/// Set while TraceError runs the error triggers, so an error traced from inside them does
		/// not start them again.
		/// </summary>
		private bool			m_b_handlingAnError;
		private bool			m_b_useDateInFileName;
		private bool			m_b_useTimeInFileName;
		/// <summary>
		/// Event elements under the tracing node; each Trace method hands this list to HandleEvent.
		/// </summary>
		private	FlexValueList	m_triggerList;

		public	bool			Control		{ get { return m_b_control; }		set { m_b_control  = value; } }
		public	bool			Event		{ get { return m_b_event; }			set { m_b_event    = value; } }
		public	bool			Error		{ get { return m_b_error; }			set { m_b_error    = value; } }
		public	bool			Action		{ get { return m_b_action; }		set { m_b_action   = value; } }
		public	bool			Property	{ get { return m_b_property; }		set { m_b_property = value; } }
		public	bool			Variable	{ get { return m_b_variable; }		set { m_b_variable = value; } }
		public	bool			Variant		{ get { return m_b_variant; }		set { m_b_variant  = value; } }
		public	bool			Function	{ get { return m_b_function; }		set { m_b_function  = value; } }
		public	bool			Date		{ get { return m_b_date; }			set { m_b_date  = value; } }
		public	bool			Time		{ get { return m_b_time; }			set { m_b_time  = value; } }
		/// <summary>
		/// The setter ignores its value; the list is only built in the constructor.
		/// </summary>
		public	FlexValueList	TriggerList	{ get { return m_triggerList; }		set { } }

		public FlexTracing(IFlexControl iFlexControl, XPathNodeIterator iter)
		{
			try
			{
				m_iFlexControl  = iFlexControl;

				m_b_handlingAnError = false;

				// Category switches default to off when the attribute is missing, while the date
				// and time stamps default to on.
				Control    = FlexXML.FlexXML.GetAttributeBool(iter, "control",  false);
				Event      = FlexXML.FlexXML.GetAttributeBool(iter, "event",    false);
				Error      = FlexXML.FlexXML.GetAttributeBool(iter, "error",    false);
				Action     = FlexXML.FlexXML.GetAttributeBool(iter, "action",   false);
				Property   = FlexXML.FlexXML.GetAttributeBool(iter, "property", false);
				Variable   = FlexXML.FlexXML.GetAttributeBool(iter, "variable", false);
				Variant    = FlexXML.FlexXML.GetAttributeBool(iter, "variant",  false);
				Function   = FlexXML.FlexXML.GetAttributeBool(iter, "function", false);
				Date	   = FlexXML.FlexXML.GetAttributeBool(iter, XPATH_DATE,   true);
				Time	   = FlexXML.FlexXML.GetAttributeBool(iter, XPATH_TIME,   true);

				m_b_useDateInFileName = FlexXML.FlexXML.GetAttributeBool(iter, XPATH_USEDATE, false);
				m_b_useTimeInFileName = FlexXML.FlexXML.GetAttributeBool(iter, XPATH_USETIME, false);

				// Used only as a prototype: FlexValueList.Add calls its New and then Init for each
				// event child.
				FlexTask flexTask = new FlexTask(null, null, null, null);
				m_triggerList = new FlexValueList();
				m_sw	  = null;

				// With a null node no triggers are read and no file is opened, so records are
				// still built and returned but not written.
				if( iter != null )
				{
					XPathNodeIterator iter2 = iter.Current.Select("event");

					while( iter2.MoveNext() )
						m_triggerList.Add( flexTask, iter2 );

					string file = FlexXML.FlexXML.GetAttributeString(iter, "file",null);

					// The file name is rebuilt around its last dot in up to four steps: open a
					// bracket, add the date, add a space and the time, close the bracket. With
					// both flags trace.xml becomes 'trace (day-month-year hour-minute-second).xml'
					// with no zero padding; with only the time it becomes 'trace (
					// hour-minute-second).xml'.
					if( m_b_useDateInFileName || m_b_useTimeInFileName )
						file = file.Substring(0, file.LastIndexOf(".")) + " (" + file.Substring(file.LastIndexOf("."));					

					if( m_b_useDateInFileName )
						file = file.Substring(0, file.LastIndexOf(".")) + DateTime.Now.Day + "-" + 
							DateTime.Now.Month + "-" + DateTime.Now.Year + file.Substring(file.LastIndexOf("."));					

					if( m_b_useTimeInFileName )
					{
						if( m_b_useTimeInFileName )
							file = file.Substring(0, file.LastIndexOf(".")) + " " + file.Substring(file.LastIndexOf("."));					

						file = file.Substring(0, file.LastIndexOf(".")) + DateTime.Now.Hour + "-" + 
							DateTime.Now.Minute + "-" + DateTime.Now.Second + file.Substring(file.LastIndexOf("."));					
					}

					if( m_b_useDateInFileName || m_b_useTimeInFileName )
						file = file.Substring(0, file.LastIndexOf(".")) + ")" + file.Substring(file.LastIndexOf("."));					

					if( file != null )
					{
						string directory = Path.GetDirectoryName(file);

						// Creates a missing directory first; a bare file name has an empty
						// directory part and is opened relative to the working directory.
						if( !string.IsNullOrEmpty(directory) && !Directory.Exists(directory) )
							Directory.CreateDirectory(directory);

						m_sw = new StreamWriter(file);

						if( m_sw != null )
						{
							// AutoFlush pushes each record out as soon as it is written, so the
							// log holds every trace made so far even if Dispose never runs.
							m_sw.AutoFlush = true;

							m_sw.WriteLine("<?xml version=\"1.0\" encoding=\"windows-1252\"?>");	
							m_sw.WriteLine("<flexgui>");	
						}
					}
				}
			}
			catch( Exception exc )
			{
				throw exc;
			}
		}

		/// <summary>
		/// Optional; while unset, traces go only to the file and to the trigger events.
		/// </summary>
		public void SetDelegate(ITracing iTracing)
		{
			m_iTracing = iTracing;
		}

		/// <summary>
		/// Year/month/day without zero padding, so a day in March gives a month part of 3, not 03.
		/// </summary>
		public static string CreateDate(DateTime dateTime)
		{
			return dateTime.Year + "/" + dateTime.Month + "/" + dateTime.Day;
		}

		/// <summary>
		/// Zero-padded 24-hour time with milliseconds, e.g. 9 h 5 min 7 s 42 ms gives 09:05:07.042.
		/// </summary>
		public static string CreateTime(DateTime dateTime)
		{
			return dateTime.Hour.ToString("00") + ":" + dateTime.Minute.ToString("00") + ":" + 
				dateTime.Second.ToString("00") + "." + dateTime.Millisecond.ToString("000");		
		}

		/// <summary>
		/// Writes the closing root element and closes the file once; later calls do nothing because
		/// the writer is cleared, and any exception while writing or closing is discarded.
		/// </summary>
		public void Dispose()
		{
			try
			{
				if( m_sw != null )
				{
					m_sw.WriteLine("</flexgui>");
					m_sw.Close();
					m_sw = null;
				}
			}
			catch{};
		}

		/// <summary>
		/// Builds the record in the reserved variable '_tracing' and stores the control name in
		/// '_control'; both are looked up through FlexVariableList.Find, which adds a variable that
		/// does not yet exist. The record is returned whether or not its category is switched on,
		/// but only written to the file when it is.
		/// </summary>
		private string ConstructTracing(FlexControl flexControl, string type, string attName1, string attValue1,
			string attName2, string attValue2, ArrayList paramNameList, ArrayList paramValueList)
		{
			try
			{
				FlexValue tracingValue = m_iFlexControl.FlexVariableList.Find("_tracing", null);
				FlexValue controlValue = m_iFlexControl.FlexVariableList.Find("_control", null);
				DateTime dateTime = DateTime.Now;


				if( tracingValue != null )
				{
					// For type 'event', control 'btn', name 'Click' and help 'Pressed' the result
					// is '  <event date="..." time="..." control="btn" name="Click"
					// help="Pressed"/>', with date and time present only when their switches are
					// on.
					tracingValue.Value = "  <" + type;

					// _control gets 'UNKNOWN' when no control is passed, which TraceControl and
					// TraceProperty always do.
					if( controlValue != null )
						controlValue.Value = (flexControl != null) ? flexControl.Name : "UNKNOWN";

					if( m_b_date )
						tracingValue.Value += " date=\"" + CreateDate(dateTime) + "\"";

					if( m_b_time )
						tracingValue.Value += " time=\"" + CreateTime(dateTime) + "\"";

					if( flexControl != null )
						tracingValue.Value += " control=\"" + flexControl.Name + "\"";

					tracingValue.Value += " " + attName1 + "=\"" + attValue1 + "\"";

					if( attName2 != null && attValue2 != null )
						tracingValue.Value += " " + attName2 + "=\"" + attValue2 + "\"";

					// Parameter pairs are added only when both lists exist and have the same
					// length; otherwise they are left out.
					if( paramNameList != null && paramValueList != null  &&
						paramNameList.Count == paramValueList.Count )
					{
						for( int i = 0; i < paramNameList.Count; i++ )
							tracingValue.Value += " " + (string) paramNameList[i] + "=\"" + 
								(string) paramValueList[i] + "\"";
					}

					tracingValue.Value += "/>";

					// A disabled category returns before the file write; a type not listed here is
					// always written.
					switch( type )
					{
						case "control":
							if( !Control )	return tracingValue.Value;	break;
						case "event":
							if( !Event )	return tracingValue.Value;	break;
						case "error":
							if( !Error )	return tracingValue.Value;	break;
						case "action":
							if( !Action )	return tracingValue.Value;	break;
						case "property":
							if( !Property )	return tracingValue.Value;	break;
						case "variable":
							if( !Variable)	return tracingValue.Value;	break;
						case "variant":
							if( !Variant)	return tracingValue.Value;	break;
						case "function":
							if( !Function)	return tracingValue.Value;	break;
					}

					// Writes are serialized on the writer so records from concurrent traces land
					// on separate lines.
					if( m_sw != null )
						lock( m_sw )
							m_sw.WriteLine(tracingValue.Value);

					return tracingValue.Value;
				}

				return "*** Application error *** Can't find reserved variable '_tracing'.";
			}
			catch( Exception exc )
			{
				throw exc;
			}
		}

		public void TraceControl(FlexControl flexControl)
		{
			// The control is passed as null, so the record has no control attribute and the
			// control's name appears as the name attribute instead.
			string xml = ConstructTracing(null, "control", "name", flexControl.Name, null, null, null, null);

			if( m_iTracing != null )
				m_iTracing.TraceControl(flexControl.Name, xml);

			// Every Trace method ends by raising its category's event against the trigger list,
			// with no event arguments and logging off.
			m_iFlexControl.HandleEvent(flexControl, m_triggerList, "control", null, "Control instantion tracing event.", false);
		}

		public void TraceEvent(FlexControl flexControl, string name, string info)
		{
			string xml = ConstructTracing(flexControl, "event", "name", name, "help", info, null, null);

			if( m_iTracing != null )
				m_iTracing.TraceEvent(name, xml);

			m_iFlexControl.HandleEvent(flexControl, m_triggerList, "event", null, "Event tracing event.", false);
		}

		public void TraceError(FlexControl flexControl, string error)
		{
			string xml = ConstructTracing(flexControl, "error", "name", error, null, null, null, null);

			if( m_iTracing != null )
				m_iTracing.TraceError(error, xml);

			// If this error was traced while the error triggers were already running, the flag is
			// cleared and the triggers are not raised again, which stops an error inside an error
			// trigger from recursing.
			if( m_b_handlingAnError )
				m_b_handlingAnError = false;
			else
			{
				m_b_handlingAnError = true;
				m_iFlexControl.HandleEvent(flexControl, m_triggerList, "error", null, "Error tracing event.", false);
				m_b_handlingAnError = false;
			}
		}

		public void TraceAction(FlexControl flexControl, string action, ArrayList paramNameList, ArrayList paramValueList)
		{
			string xml = ConstructTracing(flexControl, "action", "name", action, null, null, paramNameList, paramValueList);

			if( m_iTracing != null )
				m_iTracing.TraceAction(action, paramNameList, paramValueList, xml);

			m_iFlexControl.HandleEvent(flexControl, m_triggerList, "action", null, "Action tracing event.", false);
		}

		public void TraceProperty(FlexControl flexControl, string property, string val)
		{
			// The name attribute reads 'control.property', e.g. 'btnOk.Text', and the control
			// attribute is left out.
			string xml = ConstructTracing(null, "property", "name", flexControl.Name + "." +property, 
				"value", val, null, null);

			if( m_iTracing != null )
				m_iTracing.TraceProperty(property, val, xml);

			m_iFlexControl.HandleEvent(flexControl, m_triggerList, "property", null, "Property tracing event.", false);
		}

		public void TraceVariable(FlexControl flexControl, string variable, string val)
		{
			string xml = ConstructTracing(flexControl, "variable", "name", variable,
				"value", val, null, null);

			if( m_iTracing != null )
				m_iTracing.TraceVariable(variable, val, xml);

			m_iFlexControl.HandleEvent(flexControl, m_triggerList, "variable", null, "Variable tracing event.", false);
		}

		public void TraceVariant(FlexControl flexControl, string variant)
		{
			string xml = ConstructTracing(flexControl, "variant", "name", variant, null, null, null, null);

			if( m_iTracing != null )
				m_iTracing.TraceVariant(variant, xml);

			m_iFlexControl.HandleEvent(flexControl, m_triggerList, "variant", null, "Variant tracing event.", false);
		}

		public void TraceFunction(FlexControl flexControl, string function)
		{
			string xml = ConstructTracing(flexControl, "function", "name", function, null, null, null, null);

			if( m_iTracing != null )
				m_iTracing.TraceFunction(function, xml);

			m_iFlexControl.HandleEvent(flexControl, m_triggerList, "function", null, "Function tracing event.", false);
		}

	}
}
