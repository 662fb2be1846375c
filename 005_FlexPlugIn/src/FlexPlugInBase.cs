/*
 * Defines the base that plug-ins derive from and the text protocol used to address them. A plug-in
 * reports errors through the IFlexPlugIn it was given, and keeps its own list of sink clients that
 * other plug-ins join via DataSinkRegister. The static helpers build and parse request strings of
 * the form name arg='[value] arg2='[value2]. In that form a quote-and-bracket pair opens a value,
 * a single bracket closes it, and frames may nest inside a value.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using FlexInterop;

namespace FlexPlugIn
{
  public interface IDataSink
  {
    bool  DataSinkStart(FlexPlugInBase flexPlugIn);
    bool  DataSinkStop(FlexPlugInBase flexPlugIn);
    bool  DataSink(FlexPlugInBase flexPlugIn, object[] data);
  }

  public class FlexPlugInBase : IDataSink
  {
    public const string DATA_FORMAT_STRING                      = "string";
    public const string DATA_FORMAT_BYTE_ARRAY                  = "byte[]";
    public const string DATA_FORMAT_COMMUNICATION_STRING        = "communication.string";
    public const string DATA_FORMAT_COMMUNICATION_BYTE_ARRAY    = "communication.byte[]";

    public const string DATA_FORMAT_COMMUNICATION_RX      = "rx";
    public const string DATA_FORMAT_COMMUNICATION_TX      = "tx";

    public const string EVENT_CLICK              = "click";
    public const string EVENT_DOUBLECLICK        = "doubleclick";
    public const string EVENT_MOUSELEFTDOWN      = "mouseleftdown";
    public const string EVENT_MOUSELEFTUP        = "mouseleftup";
    public const string EVENT_MOUSERIGHTDOWN     = "mouserightdown";
    public const string EVENT_MOUSERIGHTUP       = "mouserightup";
    public const string EVENT_MOUSEMIDDLEDOWN    = "mousemiddledown";
    public const string EVENT_MOUSEMIDDLEUP      = "mousemiddleup";
    public const string EVENT_MOUSEMOVE          = "mousemove";
    public const string REQUEST_ACTION           = "action";
    public const string REQUEST_EVENT            = "event";
    public const string REQUEST_PROPERTY         = "property";
    /// <summary>
    /// The open frame is two characters and the close frame one, and the length arithmetic in
    /// GetInBetweenBrackets and RequestDeFormat depends on these lengths.
    /// </summary>
    public const string REQUEST_OPEN_FRAME       = "'[";
    public const string REQUEST_CLOSE_FRAME      = "]";
    public    string               m_name;
    protected IFlexPlugIn          m_iFlexPlugIn;
    protected Control              m_parentControl;
    protected DataSinkClientList   m_sinkClientList;
    

    public string Name
    {
      get
      {
        return (m_name);
      }
      set
      {
        m_name = value;
      }
    }
    public DataSinkClientList DataSinkClientList
    {
      get
      {
        return(m_sinkClientList);
      }
    }

    /// <summary>
    /// FlexPlugInHandler.LoadPlugIn creates plug-ins through Activator with the arguments (handler,
    /// parent control), so a derived class needs a constructor that accepts these two.
    /// </summary>
    public FlexPlugInBase(IFlexPlugIn iFlexPlugIn, Control parentControl)
    {
      m_name                = "UNKNOWN";
      SetNotificationInterface(iFlexPlugIn);
      SetParentControl(parentControl);
      m_sinkClientList      = new DataSinkClientList();
    }
    public void SetNotificationInterface(IFlexPlugIn iFlexPlugIn)
    {
      m_iFlexPlugIn = iFlexPlugIn;
    }
    public void SetParentControl(Control parentControl)
    {
      m_parentControl = parentControl;
    }

    public virtual string Type()
    {
      return ("Type () is not supported.");
    }
    public virtual string Version()
    {
      return ("Version () is not supported.");
    }
    public virtual string Author()
    {
      return ("Author () is not supported.");
    }
    public virtual string Description()
    {
      return ("Description () is not supported.");
    }
    /// <summary>
    /// Returns false here, and FlexPlugInHandler.Dispose ignores the result.
    /// </summary>
    public virtual bool Dispose()
    {
      return (false);
    }
    /// <summary>
    /// True when a method of the same name is in methodInfoList. The comparison is by name only, so
    /// any overload counts, while the two registration methods always give false.
    /// </summary>
    public static bool IsPlugInManagementMethod(MethodInfo [] methodInfoList, MethodInfo methodInfo)
    {
      // Management method ?
      if (methodInfo.Name == "DataSinkRegister"              ||
          methodInfo.Name == "DataSinkUnRegister")
      {
        return(false);
      }
      // Is managed ?
      foreach (MethodInfo methodInfoInst in methodInfoList)
      {
        if (methodInfo.Name == methodInfoInst.Name)
        {
          return(true);
        }
      }
      return(false);
    }

    /// <summary>
    /// Failures are reported through the notification interface, which must have been set by the
    /// constructor or by SetNotificationInterface.
    /// </summary>
    public virtual void DataSinkRegister(FlexPlugInBase client)
    {
      try
      {
        m_sinkClientList.Add(client);
      }
      catch (Exception e)
      {
        m_iFlexPlugIn.FlexPlugInError(this, "Exception error", e.ToString());
      }
    }
    public virtual void DataSinkUnRegister(FlexPlugInBase client)
    {
      try
      {
        m_sinkClientList.Remove(client);
      }
      catch (Exception e)
      {
        m_iFlexPlugIn.FlexPlugInError(this, "Exception error", e.ToString());
      }
    }
    public virtual void DataSinkSetFormat(FlexPlugInBase client, string format)
    {
      try
      {
        if (client == null)
        {
          return;
        }
        m_sinkClientList.SetClientFormat(client, format);
      }
      catch (Exception e)
      {
        m_iFlexPlugIn.FlexPlugInError(this, "Exception error", e.ToString());
      }
    }

    /// <summary>
    /// Example: args (a,"1") and (b,"2") with name "set" give "set a='[1] b='[2]". Pairs with a
    /// null name or value are left out. Null args give "set " with its trailing space, which the
    /// name pattern in RequestDeFormat needs in order to match.
    /// </summary>
    public static string RequestFormat(string name, FlexArgList args)
    {
      int     argCount = 0;
      string  Request;

      Request = "";
      if (null != args)
      {
        foreach (FlexArg arg in args)
        {
          if (arg.Name != null && arg.Value != null)
          {
            Request += arg.Name + "=" + REQUEST_OPEN_FRAME + arg.Value + REQUEST_CLOSE_FRAME;
            argCount++;
            if (argCount < args.Count)
            {
              Request += " ";
            }
          }
        }
      }
      return (RequestFormat(name, Request));
    }
    public static string RequestFormat(string name, string args)
    {
      return(name + " " + args);
    }

    /// <summary>
    /// Searches from open and close for the start of an open frame and the close frame that ends
    /// it, writing both back by reference. When another open frame appears before the close, skip
    /// counts the nesting and the call recurses past both, so the close found matches the outer
    /// open. Returns -1 when neither frame is found or the nesting has unwound, 0 when no close
    /// exists, and 1 when no open exists.
    /// </summary>
    public static int GetInBetweenBrackets(string search, ref int open, ref int close, ref int skip)
    {
      open  = search.IndexOf(REQUEST_OPEN_FRAME, open);
      int   nextOpen = search.IndexOf(REQUEST_OPEN_FRAME, open + REQUEST_OPEN_FRAME.Length);
      close = search.IndexOf(REQUEST_CLOSE_FRAME, close);

      if (open < 0 && close < 0)
      {
        return(-1);
      }
      if (close < 0)
      {
        return(0);
      }
      if (open < 0)
      {
        return(1);
      }
      // Example for "'[a'[b]c]": open is 0, nextOpen 3 and close 6, so skip becomes 1. The
      // recursion searches from open 2 and close 7, finds the close at 8 and writes it back,
      // leaving the outer pair at 0 and 8.
      if ( -1 != nextOpen && nextOpen < close)
      {
        skip++;
        open = open + REQUEST_OPEN_FRAME.Length;
        close = close + REQUEST_CLOSE_FRAME.Length;
        GetInBetweenBrackets(search, ref open, ref close, ref skip);
        return(0);
      }
      skip--;
      if (skip <= 0)
      {
        return(-1);
      }
      return(1);
    }
    /// <summary>
    /// Entry point used by RequestDeFormat. Open stays at the first open frame because only a copy
    /// is passed on, while close is updated. Without any open frame, the whole string from 0 to its
    /// length is reported.
    /// </summary>
    private static void GetInBetweenBrackets(string search, ref int open, ref int close)
    {
      int  skip = 0;
      if (-1 == (open = search.IndexOf(REQUEST_OPEN_FRAME, open)))
      {
        open  = 0;
        close = search.Length;
        return;
      }
      int tempOpen = open;
      GetInBetweenBrackets(search, ref tempOpen, ref close, ref skip);
    }

    public static string  RequestDeFormat(string data, out FlexArgList argList)
    {
      string            name = null;
      string            args = null;
      string            pattern;
      string[]          groupCol;
      Match             findArgs;
      Regex             recurSearchArgs;

      argList = new FlexArgList();
      // Escaped backslashes and escaped quotes become two-character placeholders of the same
      // length. An escaped quote before a bracket then cannot be read as an open frame, and the
      // indices found later still fit the restored text.
      data = data.Replace("\\\\", "\x01\x01");
      data = data.Replace("\\'",  "\x02\x02");

      // The name is the first token after leading spaces and must be followed by at least one
      // space. Text without such a space fails to match, so null is returned with an empty
      // argList. Singleline lets values span lines.
      pattern        = " *(?<name>[^ ]*) +(?<args>.*)[^ ]*";
      findArgs       = Regex.Match(data, pattern, RegexOptions.Singleline);
      if (findArgs.Success)
      {
        recurSearchArgs = new Regex(pattern);
        groupCol        = recurSearchArgs.GetGroupNames();
        name            = findArgs.Groups["name"].Value;
        args            = findArgs.Groups["args"].Value;
        if (args != null)
        {
          // argValue greedily takes the rest of the text, including later arguments, and the
          // bracket search then cuts out only this argument's framed value.
          pattern        = "(?<argName>[^ =]*) *= *(?<argValue>.*)";
          findArgs       = Regex.Match(args, pattern, RegexOptions.Singleline);
          while (findArgs != null && findArgs.Success)
          {
            recurSearchArgs = new Regex(pattern);
            groupCol        = recurSearchArgs.GetGroupNames();
            int     open, close;
            string  argValue;

            argValue = findArgs.Groups["argValue"].Value;
            open     = 0;
            close    = 0;
            // For "'[1] b='[2]" this leaves open at 0 and close at 3, giving the value "1". The
            // remainder " b='[2]" is matched on the next pass.
            GetInBetweenBrackets(argValue, ref open, ref close);
            // Rejects values where the frame is missing (the close then spans the whole value) or
            // the close lies before the open.
            if (open < 0 || close < open || close >= argValue.Length || close < REQUEST_OPEN_FRAME.Length + REQUEST_CLOSE_FRAME.Length - 1)
            {
              // On a malformed value, argList keeps the arguments parsed before it.
              return (null);
            }
            argValue = argValue.Replace("\x01\x01", "\\\\");
            argValue = argValue.Replace("\x02\x02", "\\'");
            argList.Add(findArgs.Groups["argName"].Value, argValue.Substring(open + REQUEST_OPEN_FRAME.Length, close - open - REQUEST_OPEN_FRAME.Length));
            // Parsing continues after the close frame, and the loop ends when no further
            // name=value text is left.
            argValue = argValue.Substring(close + REQUEST_CLOSE_FRAME.Length);
            findArgs = Regex.Match(argValue, pattern, RegexOptions.Singleline);
          }
        }
      }
      return (name);
    }
    
    public virtual void HandleRequest(string request)
    {
    }
    //PlugInInterface

    public virtual bool DataSinkStart(FlexPlugInBase flexPlugIn)
    {
      return(true);
    }

    public virtual bool DataSinkStop(FlexPlugInBase flexPlugIn)
    {
      return(true);
    }
    
    public virtual bool DataSink(FlexPlugInBase flexPlugIn, object[] anything)   
    {
      return (true);
    }
  }
}
