/*
 * Collects events as FlexArgList records in insertion order. Each Add overload wraps an event name
 * and up to four name/value pairs, added in the order given, and appends the result to the
 * underlying ArrayList. One call therefore yields exactly one new list entry.
 */
using System.Collections;
using FlexInterop;

namespace FlexPlugIn
{
  public class EventSyncList : ArrayList
  {
    public void Add(string flexEvent)
    {
      FlexArgList args = new FlexArgList(flexEvent);
      // Resolves to the FlexArgList overload below rather than ArrayList.Add(object), because that
      // overload is the more specific match.
      Add(args);
    }
    public void Add(FlexArgList args)
    {
      base.Add(args);
    }
    public void Add(string flexEvent, 
      string argName, string argValue
      )
    {
      FlexArgList args = new FlexArgList(flexEvent);
      args.Add(argName, argValue);
      base.Add(args);
    }
    public void Add(string flexEvent, 
      string arg1Name, string arg1Value, 
      string arg2Name, string arg2Value
      )
    {
      FlexArgList args = new FlexArgList(flexEvent);
      args.Add(arg1Name, arg1Value);
      args.Add(arg2Name, arg2Value);
      base.Add(args);
    }
    public void Add(string flexEvent, 
      string arg1Name, string arg1Value, 
      string arg2Name, string arg2Value,
      string arg3Name, string arg3Value
      )
    {
      FlexArgList args = new FlexArgList(flexEvent);
      args.Add(arg1Name, arg1Value);
      args.Add(arg2Name, arg2Value);
      args.Add(arg3Name, arg3Value);
      base.Add(args);
    }
    public void Add(string flexEvent, 
      string arg1Name, string arg1Value, 
      string arg2Name, string arg2Value,
      string arg3Name, string arg3Value,
      string arg4Name, string arg4Value
      )
    {
      FlexArgList args = new FlexArgList(flexEvent);
      args.Add(arg1Name, arg1Value);
      args.Add(arg2Name, arg2Value);
      args.Add(arg3Name, arg3Value);
      args.Add(arg4Name, arg4Value);
      base.Add(args);
    }
  }
}
