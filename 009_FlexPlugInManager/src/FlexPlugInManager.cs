/*
 * Keeps a registry of plug-in types read from XPath nodes and of the live handlers created for
 * plug-ins, held in two lists. AddPlugInType fills the type list. The string overload of AddPlugIn
 * looks a type up there by name before wrapping it in a new handler, while the other overload
 * wraps an existing plug-in object. Both overloads append to the handler list, which Find searches
 * and Dispose walks. Caught exceptions are passed to the host's IFlexPlugInManager rather than
 * thrown, so callers see false or null.
 */
namespace FlexPlugInManager
{
  using System;
  using System.Collections;
  using System.Globalization;  
  
  using System.Windows.Forms;
  using System.Xml.XPath;
  
  using FlexPlugIn;
  
  /// <summary>
  /// Summary description for FlexPlugInManager.
  /// </summary>
  public class FlexPlugInManager
  {
    /// <summary>
    /// Host callback passed to each FlexPlugInHandler this class creates.
    /// </summary>
    private FlexPlugIn.IFlexPlugInHandler m_iFlexPlugInHandler;
    /// <summary>
    /// Host callback that receives the errors caught in this class.
    /// </summary>
    private IFlexPlugInManager m_iFlexPlugInManager;
      
    /// <summary>
    /// FlexPlugInType entries, kept unique by their Type string because AddPlugInType skips
    /// repeats.
    /// </summary>
    private ArrayList m_plugInTypeList;
    /// <summary>
    /// FlexPlugInHandler entries in creation order; Find searches it and Dispose walks it.
    /// </summary>
    private ArrayList m_plugInList;
    private CultureInfo m_cultureInfo;
     
    public ArrayList PlugInTypeList 
    {
      get
      {  
        return m_plugInTypeList;
      }
      set
      {
			}
    }    

    public ArrayList PlugInList 
    {
      get
      {  
        return m_plugInList;
      }
      set
      {
			}
    }     
    
    public CultureInfo CultureInfo
    {
      get
      {  
        return m_cultureInfo;
      }
      set
      {
			}
    }       
    
	  public FlexPlugInManager(IFlexPlugInHandler iFlexPlugInHandler, IFlexPlugInManager iFlexPlugInManager, CultureInfo cultureInfo)
	  {
      m_iFlexPlugInHandler = iFlexPlugInHandler;
      m_iFlexPlugInManager = iFlexPlugInManager;
      m_cultureInfo = cultureInfo;

      m_plugInTypeList = new ArrayList();
      m_plugInList = new ArrayList();
	  }

    /// <summary>
    /// Builds a type from the node, using a handler made from the host callback alone. A type whose
    /// Type string matches one already listed is reported and dropped, yet the method still returns
    /// true. False only means an exception was caught and reported.
    /// </summary>
    public bool AddPlugInType(XPathNodeIterator iterPlugInType)
    {
      try
      {
        FlexPlugInHandler flexPlugInHandler = new FlexPlugInHandler(m_iFlexPlugInHandler);
        FlexPlugInType flexPlugInType = new FlexPlugInType(flexPlugInHandler, iterPlugInType);
        bool b_other = true;
        
        foreach(FlexPlugInType flexPlugInType_other in m_plugInTypeList)
        {
          if(flexPlugInType_other.Type == flexPlugInType.Type)
          {
            m_iFlexPlugInManager.FlexPlugInManagerError("Application error: plugin type '" + flexPlugInType_other.Type + "' is specified more than once.", "Second type definition will be ignored.");
            b_other = false;
            break;
          }
        }
        if(b_other == true)
        {
          m_plugInTypeList.Add(flexPlugInType);
        }
        return true;
      }
      catch(System.Exception e)
      {
        m_iFlexPlugInManager.FlexPlugInManagerError("Exception error in FlexPlugInManager.AddPlugInTypes", e.ToString());
      }
      return false;
    }
    
    public FlexPlugInHandler Find(FlexPlugInBase flexPlugIn)
    {
      try
      {  
        foreach(FlexPlugInHandler flexPlugInHandler in m_plugInList)
        {
          // Casting both sides to object makes this a reference comparison, not any overloaded
          // equality.
          if((object)flexPlugIn == (object)flexPlugInHandler.FlexPlugIn)
          {
            return flexPlugInHandler;
          }
        }
      }
      catch(System.Exception e)
      {
        m_iFlexPlugInManager.FlexPlugInManagerError("Exception error in FlexPlugInManager.Find", e.ToString());
      }
      return null;
    }

    public FlexPlugInHandler AddPlugIn(FlexPlugInBase flexPlugIn, Control parentControl, bool b_hookInterface) 
    {
      try
      {
        FlexPlugInHandler flexPlugInHandler = new FlexPlugInHandler(m_iFlexPlugInHandler, parentControl, flexPlugIn, b_hookInterface);
        m_plugInList.Add(flexPlugInHandler);
        return flexPlugInHandler;
      }
      catch(System.Exception e)
      {
        m_iFlexPlugInManager.FlexPlugInManagerError("Exception error in FlexPlugInManager.AddPlugIn", e.ToString());
      }
      return null;
    }
  	
    public FlexPlugInHandler AddPlugIn(string type, Control parentControl)
    {
      try
      {
        // The first type whose Type equals the name wins. With no match the loop ends and null is
        // returned without any error being reported.
        foreach(FlexPlugInType flexPlugInType in m_plugInTypeList)
        {
          if(flexPlugInType.Type == type)
          {
            FlexPlugInHandler flexPlugInHandler = new FlexPlugInHandler(m_iFlexPlugInHandler, parentControl, flexPlugInType);
            m_plugInList.Add(flexPlugInHandler);
            return flexPlugInHandler;
          }
        }
      }
      catch(System.Exception e)
      {
        m_iFlexPlugInManager.FlexPlugInManagerError("Exception error in FlexPlugInManager.AddPlugIn", e.ToString());
      }
      return null;
    }

    public void Dispose()
    {
      try
      {
        // An exception from one handler ends the loop, so later handlers are not disposed; the
        // list itself is not cleared.
        foreach(FlexPlugInHandler flexPlugInHandler in m_plugInList)
        {
          flexPlugInHandler.Dispose();
        }
      }      
      catch(System.Exception e)
      {
        m_iFlexPlugInManager.FlexPlugInManagerError("Exception error in FlexPlugInManager.Dispose", e.ToString());
      }      
    }
  }
}
