/*
 * PlugInControl is a FlexControl that wraps one plug-in registered with the FlexGUI's
 * FlexPlugInManager. Both constructors register the plug-in under the parent's Windows Forms
 * control and keep the handler that comes back. The first constructor takes a plug-in object and a
 * name; the second takes a type string and reads the name from the handler. The loading, Execute
 * and property methods forward to that handler, report exceptions through FlexGUI.OnError, and
 * return false or null on failure.
 */
using System;
using FlexPlugIn;
using FlexControl;
using FlexInterop;

namespace FlexGUI
{
	public class PlugInControl : FlexControl.FlexControl
	{
		private FlexGUI        m_flexGUI;
		private FlexPlugInHandler m_flexPlugInHandler;
		private bool	       m_b_hookInterface;
		
		public FlexPlugInHandler FlexPlugInHandler
		{
			get
			{
				return m_flexPlugInHandler;

			}
			// The setter ignores its value, so the handler can only come from a constructor.
			set
			{
			}
		}

		public bool HookInterface
		{
			
			get
			{
				return m_b_hookInterface;
			}
		}

		public PlugInControl(FlexControl.FlexControl parent, FlexGUI flexGUI, FlexPlugInBase flexPlugIn , string name, bool b_hookInterface ) : base(parent.IFlexControl)
		{
			m_flexGUI = flexGUI;
			m_parent = parent;
			m_name = name;
			m_b_hookInterface = b_hookInterface;
			
			System.Windows.Forms.Control control = null;

			if(m_parent != null)
			{
				control = m_parent.Control;
			}
			
			m_flexPlugInHandler = m_flexGUI.FlexPlugInManager.AddPlugIn(flexPlugIn, control, b_hookInterface);
		}

		public PlugInControl(FlexControl.FlexControl parent, FlexGUI flexGUI , string type) : base(parent.IFlexControl)
		{
			m_flexGUI = flexGUI;
			m_parent = parent;
			
			System.Windows.Forms.Control control = null;

			if(m_parent != null)
			{
				control = m_parent.Control;
			}
			
			m_flexPlugInHandler = m_flexGUI.FlexPlugInManager.AddPlugIn(type, control);
			
			m_name = m_flexPlugInHandler.Name;
		}
		
		public void Initialize( System.Xml.XPath.XPathNodeIterator iter )
		{
			base.Initialize( iter, null, m_parent, m_parent.IFlexControl , true);
		}
		
		public bool LoadType()
		{
			try
			{
				if(m_flexPlugInHandler != null)
				{
					return(m_flexPlugInHandler.LoadType());
				}
			}
			catch (Exception exception)
			{
				m_flexGUI.OnError(null, exception);
			}
			
			return(false);
		}

		public bool LoadPlugIn()
		{
			try
			{
				if(m_flexPlugInHandler != null)
				{
					// The plug-in is loaded under this control's Name. With the type-string
					// constructor, that name was read from the handler.
					return(m_flexPlugInHandler.LoadPlugIn(Name));
				}
			}
			catch (Exception exception)
			{
				m_flexGUI.OnError(null, exception);
			}
			
			return(false);
		}
		
		public string Execute(string method , FlexValueList attributeList)
		{
			try
			{
				if(FlexPlugInHandler != null)
				{
					// Each FlexValue becomes one name/value argument, in list order. The method is
					// then invoked by name, and its string result is returned, or null if there is
					// no handler or a failure occurs.
					FlexArgList	flexArgList = new FlexArgList();
					
					foreach(FlexValue attribute in attributeList)
					{ 
						flexArgList.Add(attribute.Name, attribute.Value);
					}
					
					return( FlexPlugInHandler.Invoke(method , flexArgList));
				}
			}
			catch (Exception exception)
			{
				m_flexGUI.OnError(null, exception);
			}
			
			return(null);
		}
		
		public override object GetProperty(string property)
		{
			object prop = null;

			try
			{
				if(FlexPlugInHandler != null)
				{
					prop = FlexPlugInHandler.GetProperty(property);
				}
				
				// A null from the plug-in counts as not handled, so the base FlexControl is asked
				// next. A plug-in property whose value is null therefore falls through to the
				// base.
				return prop != null ? prop : base.GetProperty(property);
			}
			catch (Exception exception)
			{
				m_flexGUI.OnError(null, exception);
			}
			
			return(null);
		}

		public override bool SetProperty(string property, string val, bool b_log)
		{
			bool b_ok = false;
			
			try
			{
				if(FlexPlugInHandler != null)
				{
					b_ok = FlexPlugInHandler.SetProperty(property, val);
				}
				
				if(!b_ok)
				{
					// The base is used only when the plug-in did not accept the property, and it
					// is always given true as the log flag.
					b_ok = base.SetProperty(property, val, true);
				}
				
				return(b_ok);
			}
			catch (Exception exception)
			{
				m_flexGUI.OnError(null, exception);
			}
			
			return(false);
		}

		public override void Dispose()
		{
			base.Dispose();
		}
	}
}
