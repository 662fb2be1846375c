/*
 * Receives each trace after FlexTracing builds it, with the traced names or values plus the
 * record's XML text, even when that category is not written to file.
 */
using System.Collections;


namespace FlexControl
{
	public interface ITracing
	{
		void TraceControl(string control, string xml);
		void TraceEvent(string name, string xml);
		void TraceError(string error, string xml);
		void TraceAction(string action, ArrayList paramNameList, ArrayList paramValueList, string xml);
		void TraceProperty(string property, string val, string xml);
		void TraceVariable(string variable, string val, string xml);
		void TraceVariant(string variant, string xml);
		void TraceFunction(string function, string xml);
	}
}
