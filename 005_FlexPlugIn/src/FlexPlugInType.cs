/*
 * Loads a plug-in class and lets a host call it by name through reflection. FlexPlugInType says
 * where the class lives, and FlexPlugInHandler resolves it to a System.Type. The handler wraps
 * each public method in a FlexPlugInMethod, caches the public properties and creates the instance.
 * Calls arrive as a method or property name with string arguments, which the host's
 * IFlexPlugInHandler converts to typed values, and results come back as strings. LoadType, or
 * LoadPlugIn which calls it, must run before Invoke, GetProperty or SetProperty can find anything.
 */
using System;
using System.Collections;
using System.Reflection;
using FlexInterop;
using FlexXML;
using System.Xml;
using System.Xml.XPath;

namespace FlexPlugIn
{
  /// <summary>
  /// Describes a plug-in by type label, assembly path and class name. TypeInst stays null until
  /// FlexPlugInHandler.LoadType resolves it.
  /// </summary>
  public class FlexPlugInType
  {
    public const string XPATH_TYPE        = "type";

    public const string XPATH_DLL         = "dll";
    public const string XPATH_CLASS       = "class";

    private FlexPlugInHandler m_flexPlugInHandler;
    private string            m_dll;
    private string            m_type;
    private string            m_class;
    private System.Type       m_typeInst;
    
    public string Dll
    {
      get
      {
        return(m_dll);
      }
    }
    public string Type
    {
      get
      {
        return(m_type);
      }
    }
    public string Class
    {
      get
      {
        return(m_class);
      }
    }

    public System.Type TypeInst
    {
      get
      {
        return(m_typeInst);
      }
      set
      {
        m_typeInst = value;
      }
    }

    public FlexPlugInType(FlexPlugInHandler flexPlugInHandler, string type, string dll, string cls)
    {
      try
      {
        m_flexPlugInHandler = flexPlugInHandler;
        m_type = type;
        m_dll   = dll;
        m_class = cls;
        m_typeInst = null;
      }
      catch(Exception e)
      {
        flexPlugInHandler.IFlexPlugInHandler.FlexPlugInHandlerError(flexPlugInHandler, "Exception error in FlexPlugInType.FlexPlugInType", e.ToString());
      }
    }
    /// <summary>
    /// Reads the type attribute and the dll and class child values from the iterator's current
    /// node, passing null as each default.
    /// </summary>
    public FlexPlugInType(FlexPlugInHandler flexPlugInHandler, System.Xml.XPath.XPathNodeIterator iterPlugInType)
    {
      try
      {
        m_flexPlugInHandler = flexPlugInHandler;
        m_type  = FlexXML.FlexXML.GetAttributeString(iterPlugInType, XPATH_TYPE, null);
        m_dll   = FlexXML.FlexXML.GetString(iterPlugInType, XPATH_DLL, null);
        m_class = FlexXML.FlexXML.GetString(iterPlugInType, XPATH_CLASS, null);
        m_typeInst = null;
      }
      catch(Exception e)
      {
        m_flexPlugInHandler.IFlexPlugInHandler.FlexPlugInHandlerError(m_flexPlugInHandler, "Exception error in FlexPlugInType.FlexPlugInType", e.ToString());
      }
    }
  }

  /// <summary>
  /// Wraps one reflected method with an argument array that is built once and reused on every call,
  /// so each Invoke overwrites the previous call's values.
  /// </summary>
  public class FlexPlugInMethod
  {
    private FlexPlugInHandler               m_flexPlugInHandler;
    private MethodInfo                      m_methodInfo;
    private System.Reflection.ParameterInfo[]  m_parameterInfoList;
    private object[]                        m_parameterList;

    public MethodInfo MethodInfo
    {
      get
      {
        return(m_methodInfo);
      }
      set
      {
      }
    }

    public System.Reflection.ParameterInfo[] ParameterInfoList
    {
      get
      {
        return(m_parameterInfoList);
      }
      set
      {
      }
    }
    public FlexPlugInMethod(FlexPlugInHandler flexPlugInHandler, MethodInfo methodInfo)
    {
      try
      {
        m_flexPlugInHandler = flexPlugInHandler;
        m_methodInfo        = methodInfo;
        m_parameterInfoList = m_methodInfo.GetParameters();
        m_parameterList     = new object[m_parameterInfoList.Length];
        for (int i = 0; i < m_parameterList.Length; i++)
        {
          m_parameterList[i] = null;
        }
      }
      catch(Exception e)
      {
        m_flexPlugInHandler.IFlexPlugInHandler.FlexPlugInHandlerError(m_flexPlugInHandler, "Exception error in FlexPlugInMethod.FlexPlugInMethod", e.ToString());
      }
    }

    /// <summary>
    /// Fills each parameter with the argument of the same name from parameterList, converted by
    /// ResolvePluginType, so the order of arguments in the list does not matter. Returns the
    /// converted return value. Returns null when the wrapper or handler is incomplete, or when any
    /// step throws.
    /// </summary>
    public string Invoke(FlexArgList parameterList, FlexPlugInBase plugIn, FlexPlugInHandler flexPlugInHandler)
    {
      try
      {
        if  (   m_parameterList == null            || flexPlugInHandler == null 
                                                   ||
            flexPlugInHandler.IFlexPlugInHandler == null ||
            m_methodInfo == null       
            )
        {
          return(null);
        }
        System.Reflection.ParameterInfo            parameterInfo;
        FlexInterop.FlexArg  arg;
        for (int i = 0; i < m_parameterList.Length; i++)
        {
          m_parameterList[i] = flexPlugInHandler.IFlexPlugInHandler.ResolvePluginType(flexPlugInHandler, parameterList.GetArgValue(m_parameterInfoList[i].Name), m_parameterInfoList[i].ParameterType);
        }

        // Reflection writes out values back into m_parameterList, which the loop below reads.
        // Exceptions from the plug-in method arrive wrapped and are reported through the catch.
        object returnObj = m_methodInfo.Invoke(plugIn, m_parameterList);

        for (int i = 0; i < m_parameterInfoList.Length; i++)
        {
          parameterInfo = m_parameterInfoList[i];
          // Only out parameters are copied back; ref parameters are not. The parameter's type is a
          // by-reference type, so GetElementType gives the type to convert.
          if (parameterInfo.IsOut)
          {
            // Out values are written back by name, as the inputs were read.
            arg = parameterList.GetArg(parameterInfo.Name);
            arg.ValueOut = flexPlugInHandler.IFlexPlugInHandler.EnsolvePluginType(flexPlugInHandler, m_parameterList[i], parameterInfo.ParameterType.GetElementType());
          }
        }
        return(flexPlugInHandler.IFlexPlugInHandler.EnsolvePluginType(flexPlugInHandler, returnObj, m_methodInfo.ReturnType));
      }
      catch(Exception e)
      {
        // Errors go to the handler given at construction, not to the one passed into this call.
        m_flexPlugInHandler.IFlexPlugInHandler.FlexPlugInHandlerError(m_flexPlugInHandler, "Exception error in FlexPlugInMethod.Invoke", e.ToString());
      }
      return(null);
    }
  }

  /// <summary>
  /// Holds one plug-in instance with its reflected methods and properties. Implements IFlexPlugIn
  /// so that a plug-in reports to it, and it forwards those reports to the host.
  /// </summary>
  public class FlexPlugInHandler : IFlexPlugIn
  {
    private string            m_name;
    private IFlexPlugInHandler m_iFlexPlugInHandler;
    private FlexPlugInType    m_flexPlugInType;
    private Assembly          m_assembly;
    private FlexPlugInBase    m_plugIn;
    private ArrayList         m_methodList;
    private System.Reflection.PropertyInfo[] m_propertyInfoList;
    private System.Windows.Forms.Control m_parentControl;

    public string Name
    {
      get
      {
        return (m_name);
      }
    }
    public FlexPlugInType FlexPlugInType
    {
      get
      {
        return (m_flexPlugInType);
      }
    }
    public FlexPlugInBase FlexPlugIn
    {
      get
      {
        return(m_plugIn);
      }
      set
      {
        m_plugIn = value;
      }
    }

    public ArrayList MethodList
    {
      get
      {
        return(m_methodList);
      }
    }

    public PropertyInfo[] PropertyInfoList
    {
      get
      {
        return (m_propertyInfoList);
      }
    }
    public IFlexPlugInHandler IFlexPlugInHandler
    {
      get
      {
        return (m_iFlexPlugInHandler);
      }
    }
    public FlexPlugInHandler(IFlexPlugInHandler iFlexPlugInHandler)
    {
      try
      {
        m_name               = "UNKNOWN";
        m_iFlexPlugInHandler = iFlexPlugInHandler;
        m_parentControl      = null;
        m_flexPlugInType     = null;
        m_assembly           = null;
        m_plugIn             = null;
        m_methodList         = null;
        m_propertyInfoList   = null;
        m_name               = null;
      }
      catch(Exception e)
      {
        m_iFlexPlugInHandler.FlexPlugInHandlerError(this, "Exception error in FlexPlugInHandler.FlexPlugInHandler", e.ToString());
      }
    }
    /// <summary>
    /// Wraps an existing instance. With b_hookInterface set, the plug-in's error and event reports
    /// are redirected to this handler and from there to the host. A null flexPlugIn throws inside
    /// the try and is reported.
    /// </summary>
    public FlexPlugInHandler(IFlexPlugInHandler iFlexPlugInHandler, System.Windows.Forms.Control parentControl, FlexPlugInBase flexPlugIn, bool b_hookInterface)
    {
      try
      {
        m_name               = "UNKNOWN";
        m_iFlexPlugInHandler = iFlexPlugInHandler;
        m_parentControl      = parentControl;
        m_flexPlugInType     = null;
        m_assembly           = null;
        m_methodList         = null;
        m_propertyInfoList   = null;
        m_name               = flexPlugIn.Name;
        m_plugIn             = flexPlugIn;
        if (b_hookInterface)
        {
          m_plugIn.SetNotificationInterface(this);
        }
      }
      catch(Exception e)
      {
        m_iFlexPlugInHandler.FlexPlugInHandlerError(this, "Exception error in FlexPlugInHandler.FlexPlugInHandler", e.ToString());
      }
    }
    /// <summary>
    /// The type comes from flexPlugInType, and the instance is created by a later LoadPlugIn.
    /// </summary>
    public FlexPlugInHandler(IFlexPlugInHandler iFlexPlugInHandler, System.Windows.Forms.Control parentControl, FlexPlugInType flexPlugInType)
    {
      try
      {
        m_iFlexPlugInHandler = iFlexPlugInHandler;
        m_parentControl      = parentControl;
        m_flexPlugInType     = flexPlugInType;
        m_assembly           = null;
        m_plugIn             = null;
        m_methodList         = null;
        m_propertyInfoList   = null;
        m_name               = "UNKNOWN";
      }
      catch(Exception e)
      {
        m_iFlexPlugInHandler.FlexPlugInHandlerError(this, "Exception error in FlexPlugInHandler.FlexPlugInHandler", e.ToString());
      }
    }
    /// <summary>
    /// Resolves the type, then fills the method list and the property cache. When an instance
    /// already exists, its runtime type is used and the descriptor gets "UNKNOWN" as its DLL.
    /// Otherwise the DLL at the descriptor's path is loaded and searched.
    /// </summary>
    public bool LoadType()
    {
      try
      {
        MethodInfo [] methodInfoList;

        m_methodList        = new ArrayList();
        if (m_plugIn != null)
        {
          System.Type   type;
          type  = m_plugIn.GetType();
          m_flexPlugInType = new FlexPlugInType(this, type.Name, "UNKNOWN", type.Name);
          m_flexPlugInType.TypeInst = type;
        }
        else
        {
          m_assembly          = Assembly.LoadFrom(m_flexPlugInType.Dll);
          System.Type [] typeInstList = m_assembly.GetTypes();
          foreach(System.Type typeInst in typeInstList)
          {
            // Matches the simple class name only, so the namespace is ignored. IsSubclassOf leaves
            // out FlexPlugInBase itself, and the first match in GetTypes order wins.
            if ((typeInst.IsSubclassOf(typeof(FlexPlugInBase)) && typeInst.Name == m_flexPlugInType.Class))
            {
              m_flexPlugInType.TypeInst = typeInst;
              break;
            }
          }
          if (m_flexPlugInType.TypeInst == null)
          {
            m_iFlexPlugInHandler.FlexPlugInHandlerError(this, "Error in FlexPlugInHandler", "Can't instantiate plugin with classname '" + m_flexPlugInType.Class + "' in DLL '" + m_flexPlugInType.Dll + ".'");
            return(false);
          }
        }
        // GetMethods lists public methods including inherited ones, so base-class methods and
        // those of System.Object become callable by name too.
        methodInfoList      = m_flexPlugInType.TypeInst.GetMethods();
        foreach (MethodInfo methodInfo in methodInfoList)
        {
          m_methodList.Add(new FlexPlugInMethod(this, methodInfo));
        }
        m_propertyInfoList = m_flexPlugInType.TypeInst.GetProperties();
        return(true);
      }
      catch(System.Exception e)
      {
        m_iFlexPlugInHandler.FlexPlugInHandlerError(this, "Exception error in FlexPlugInHandler", e.ToString());
      }
      return(false);
    }

    /// <summary>
    /// LoadType's return value is not checked. The TypeInst test below covers a missing descriptor
    /// or a class that was not found. If an instance already existed, it is replaced by a new one
    /// of the same type.
    /// </summary>
    public bool LoadPlugIn(string name)
    {
      try
      {
        LoadType();
        if (m_flexPlugInType == null || m_flexPlugInType.TypeInst == null)
        {
          return(false);
        }
        // Passing this handler as the IFlexPlugIn argument makes the new plug-in report its errors
        // and events here.
        object[] parameters = {this, m_parentControl};
        m_plugIn     = (FlexPlugInBase)Activator.CreateInstance(m_flexPlugInType.TypeInst, parameters);
        m_plugIn.Name = name;
        return(true);
      }
      catch(System.Exception e)
      {
        m_iFlexPlugInHandler.FlexPlugInHandlerError(this, "Exception error in FlexPlugInHandler", e.ToString());
      }
      return(false);
    }

    /// <summary>
    /// Overloads are not told apart: the first wrapper whose method name matches is used. Returns
    /// null before LoadType has run, when no method matches, or on failure.
    /// </summary>
    public virtual string Invoke(string method, FlexArgList argList)
    {
      try
      {
        if (m_methodList != null)
        {
          foreach (FlexPlugInMethod methodInfo in m_methodList)
          {
            if (method == methodInfo.MethodInfo.Name)
            {
              return(methodInfo.Invoke(argList, m_plugIn, this));
            }
          }
        }
      }
      catch (System.Exception e)
      {
        m_iFlexPlugInHandler.FlexPlugInHandlerError(this, "Exception error in FlexPlugInHandler", e.ToString());
      }
      return(null);
    }

    /// <summary>
    /// Reads a public property by exact name. Returns null when none matches, when the property
    /// holds null, or when reading fails, including before LoadType has filled the property list.
    /// </summary>
    public object GetProperty(string property)
    {
      try
      {
        foreach (PropertyInfo propertyInfo in m_propertyInfoList)
        {
          if (property == propertyInfo.Name)
          {
            object retval = propertyInfo.GetValue(m_plugIn, null);
            return(retval);
          }
        }
      }
      catch (System.Exception e)
      {
        m_iFlexPlugInHandler.FlexPlugInHandlerError(this, "Exception error in FlexPlugInHandler.GetProperty", e.ToString());
      }
      return(null);
    }

    /// <summary>
    /// The string is converted to the property's type by the host's ResolvePluginType before
    /// assignment. Returns false if no property of that name exists or if the conversion or
    /// assignment throws.
    /// </summary>
    public bool SetProperty(string property, string val)
    {
      try
      {
        foreach (PropertyInfo propertyInfo in m_propertyInfoList)
        {
          if (property == propertyInfo.Name)
          {
            System.Type valueType = propertyInfo.PropertyType;
            object valueInst = IFlexPlugInHandler.ResolvePluginType(this, val, valueType);
            propertyInfo.SetValue(m_plugIn, valueInst, null);
            return(true);
          }
        }
      }
      catch (System.Exception e)
      {
        m_iFlexPlugInHandler.FlexPlugInHandlerError(this, "Exception error in FlexPlugInHandler.SetProperty", e.ToString());
      }
      return(false);
    }
    /// <summary>
    /// Passes the plug-in's error to the host with this handler as sender; the flexPlugIn argument
    /// is not forwarded.
    /// </summary>
    public bool FlexPlugInError(FlexPlugInBase flexPlugIn, string plugInError, string info)
    {
      try
      {
        m_iFlexPlugInHandler.FlexPlugInHandlerError(this, plugInError, info);
        return(true);
      }
      catch(System.Exception e)
      {
        m_iFlexPlugInHandler.FlexPlugInHandlerError(this, "Exception error in FlexPlugInManager.FlexPlugInError", e.ToString());
      }
      return(false);
    }

    /// <summary>
    /// eventArgs and info reach the host unchanged, with this handler as sender.
    /// </summary>
    public bool FlexPlugInEvent(FlexPlugInBase flexPlugIn, string plugInEvent, FlexArgList eventArgs, string info)
    {
      try
      {
        m_iFlexPlugInHandler.FlexPlugInHandlerEvent(this, plugInEvent, eventArgs, info);
        return(true);
      }
      catch(System.Exception e)
      {
        FlexPlugInError(null, "Exception error in FlexPlugInManager.FlexPlugInEvent", e.ToString());
      }
      return(false);
    }
    /// <summary>
    /// Returns true even when the plug-in's own Dispose returns false; only an exception gives
    /// false.
    /// </summary>
    public bool Dispose()
    {
      try
      {
        if (m_plugIn != null)
        {
          m_plugIn.Dispose();
        }
        return (true);
      }
      catch(System.Exception e)
      {
        m_iFlexPlugInHandler.FlexPlugInHandlerError(this, "Exception error in FlexPlugInHandler.Dispose", e.ToString());
      }
      return(false);
    }

  }
}
