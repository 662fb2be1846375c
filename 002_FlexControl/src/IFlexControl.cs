/*
 * Contract through which controls and tracing reach their host: control and font lookup, action
 * execution, include and static loop processing, error reporting, event dispatch, plug-in
 * creation, and the shared lists of properties, variables, triggers and functions.
 */
using System;
using System.Windows.Forms;
using FlexInterop;
using System.Collections;
using System.Xml.XPath;

namespace FlexControl
{
	public interface IFlexControl
	{
		FlexControl FindFlexControl(string name);
		string Execute(FlexControl flexControl, FlexValue flexAction, bool b_log);
		string ProcessIncludes(XPathNodeIterator iter, IncludeDelegate includeDelegate, string element);
		void ProcessStaticForLoops(XPathNodeIterator iter, StaticForLoopDelegate staticForLoopDelegate);
		void OnError(FlexControl flexControl, string error);
		void OnError(FlexControl flexControl, Exception exc);
		FlexFont FindFont(string name);
		string GetReferenceValue(FlexControl flexControl, string attribute);
		/// <summary>
		/// FlexTracing calls this with its own trigger list, the category name as the event name,
		/// no arguments and logging off.
		/// </summary>
		bool HandleEvent(FlexControl flexControl, FlexValueList flexTriggerList, string name, FlexArgList eventArgs, string info, bool b_log);
		void PlugInInstantiate(FlexControl parent, XPathNodeIterator iter);

		int						NumberOfControls						{ get; set; }
		ArrayList				MainFormList							{ get; }
		FlexControl				RootFlexControl							{ get; }
		ArrayList				FlexFormList							{ get; }
		FlexValueList			FlexPropertyDefaultList					{ get; }
		/// <summary>
		/// FlexTracing finds the reserved variables '_tracing' and '_control' through this list.
		/// </summary>
		FlexVariableList		FlexVariableList						{ get; }
		FlexValueList			FlexTriggerDefaultList					{ get; }
		FlexValueList			FlexTriggerList							{ get; }
		FlexValueList			FlexFunctionList						{ get; }
		FlexTracing				FlexTracing								{ get; }
		bool					IsClosing								{ get; }
		FlexControl				LastMouseLeft							{ get; set; }
		FlexControl				LastMouseRight							{ get; set; }
		FlexControl				LastMouseMiddle							{ get; set; }
	}
}
