using System;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml.XPath;
using FlexControl;
using FlexInterop;
using FlexPlugIn;

namespace FlexGUI
{
	/// <summary>
	/// The plug-in part of FlexGUI: instantiates the plug-ins a control declares, calls their
	/// methods, passes their events and errors on, and serves the remote requests of
	/// FlexPlugInFlexGUI.
	/// </summary>
	public partial class FlexGUI
	{
		public const string REMOTE_PLUGIN = "flexgui";

		// Plug-ins raise events on their own threads; this control, made on the GUI thread,
		// hands them over to it.
		private Control m_invoker;

		/// <summary>
		/// The program's own remote-request plug-in, registered under the name "flexgui".
		/// </summary>
		private void PlugInCreateRemote()
		{
			m_invoker = new Control();
			IntPtr handle = m_invoker.Handle;
			FlexPlugInFlexGUI remote = new FlexPlugInFlexGUI(null, null);
			PlugInRegister(remote, REMOTE_PLUGIN, null, true);
			remote.SetFlexGUI(this);
		}

		/// <summary>
		/// Each plugin child of a control becomes a PlugInControl; an unknown type, or a DLL or
		/// class that can't be loaded, is reported and the rest of the GUI goes on.
		/// </summary>
		public void PlugInInstantiate(FlexControl.FlexControl parent, XPathNodeIterator iter)
		{
			XPathNodeIterator plugins = iter.Current.Select(FlexControl.FlexControl.XPATH_PLUGIN);
			while(plugins.MoveNext())
			{
				string type = FlexXML.FlexXML.GetAttributeString(plugins, FlexControl.FlexControl.XPATH_TYPE, null);
				bool b_known = false;
				foreach(FlexPlugInType plugInType in m_flexPlugInManager.PlugInTypeList)
				{
					b_known |= (plugInType.Type == type);
				}
				if(!b_known)
				{
					OnError(parent, "Unknown plugin type '" + type + "'.");
					continue;
				}
				PlugInControl plugInControl = new PlugInControl(parent, this, type);
				plugInControl.Initialize(plugins.Clone());
				if(!plugInControl.LoadPlugIn())
				{
					OnError(parent, "Can't load plugin '" + plugInControl.Name + "' of type '" + type + "'.");
					continue;
				}
				m_plugInControlList.Add(plugInControl);
				if(plugInControl.FlexPlugInHandler.FlexPlugIn is FlexPlugInFlexGUI)
				{
					((FlexPlugInFlexGUI) plugInControl.FlexPlugInHandler.FlexPlugIn).SetFlexGUI(this);
				}
			}
		}

		/// <summary>
		/// Registers a plug-in object that the program made itself; parent may be null. An earlier
		/// registration under the same name is replaced.
		/// </summary>
		public PlugInControl PlugInRegister(FlexPlugInBase flexPlugIn, string name, FlexControl.FlexControl parent, bool b_hookInterface)
		{
			if(parent == null)
			{
				parent = m_root;
			}
			PlugInControl earlier = m_plugInControlList.Find(name);
			if(earlier != null)
			{
				m_plugInControlList.Remove(earlier);
				m_flexPlugInManager.PlugInList.Remove(earlier.FlexPlugInHandler);
				earlier.Parent.Childs.Remove(earlier);
			}
			flexPlugIn.Name = name;
			PlugInControl plugInControl = new PlugInControl(parent, this, flexPlugIn, name, b_hookInterface);
			plugInControl.Initialize(name, null, parent, this, true);
			plugInControl.LoadType();
			m_plugInControlList.Add(plugInControl);
			return plugInControl;
		}

		private string PlugInExecute(string plugIn, string method, FlexValueList parameters)
		{
			PlugInControl plugInControl = m_plugInControlList.Find(plugIn);
			if(plugInControl == null)
			{
				OnError(null, "Unknown plugin '" + plugIn + "' in action '" + plugIn + "." + method + "'.");
				return null;
			}
			foreach(FlexPlugInMethod flexPlugInMethod in plugInControl.FlexPlugInHandler.MethodList)
			{
				if(flexPlugInMethod.MethodInfo.Name == method)
				{
					return plugInControl.Execute(method, parameters);
				}
			}
			OnError(plugInControl, "Unknown method '" + method + "' of plugin '" + plugIn + "'.");
			return null;
		}

		/// <summary>
		/// The loaded plug-ins with their methods and properties, shown in a read-only view and
		/// returned as text.
		/// </summary>
		private string PlugInDump()
		{
			StringBuilder dump = new StringBuilder();
			foreach(PlugInControl plugInControl in m_plugInControlList)
			{
				FlexPlugInHandler handler = plugInControl.FlexPlugInHandler;
				dump.Append(plugInControl.Name + " (" + handler.FlexPlugInType.Type + ", " + handler.FlexPlugInType.Dll + ")\r\n");
				foreach(FlexPlugInMethod method in handler.MethodList)
				{
					string parameters = "";
					foreach(ParameterInfo parameter in method.ParameterInfoList)
					{
						parameters += (parameters == "" ? "" : ", ") + parameter.ParameterType.Name + " " + parameter.Name;
					}
					dump.Append("  method " + method.MethodInfo.ReturnType.Name + " " + method.MethodInfo.Name + "(" + parameters + ")\r\n");
				}
				foreach(PropertyInfo property in handler.PropertyInfoList)
				{
					dump.Append("  property " + property.PropertyType.Name + " " + property.Name + "\r\n");
				}
			}
			Form form = new Form();
			form.Text = "Plugin dump";
			form.SetBounds(0, 0, 600, 400);
			TextboxNoEdit view = new TextboxNoEdit();
			view.Dock = DockStyle.Fill;
			view.Text = dump.ToString();
			form.Controls.Add(view);
			form.Show();
			return dump.ToString();
		}

		public bool FlexPlugInHandlerEvent(FlexPlugInHandler flexPlugInHandler, string pluginEvent, FlexArgList eventArgs, string info)
		{
			PlugInControl plugInControl = m_plugInControlList.Find(flexPlugInHandler);
			if(plugInControl == null)
			{
				return false;
			}
			bool b_queued = m_invoker.InvokeRequired;
			FlexArgList args = eventArgs;
			if(b_queued && eventArgs != null)
			{
				// The plug-in reuses its list for its next event, so the queued handler gets a copy
				// of the values as they are now.
				args = new FlexArgList(eventArgs.Owner);
				foreach(FlexArg arg in eventArgs)
				{
					args.Add(arg.Name, arg.Value);
				}
			}
			MethodInvoker handle = delegate { plugInControl.HandleEvent(null, pluginEvent, args, info, true); };
			if(b_queued)
			{
				m_invoker.BeginInvoke(handle);
			}
			else
			{
				handle();
			}
			return true;
		}

		public bool FlexPlugInHandlerError(FlexPlugInHandler flexPlugInHandler, string pluginError, string info)
		{
			OnError(m_plugInControlList.Find(flexPlugInHandler), pluginError + " [" + info + "]");
			return true;
		}

		public bool FlexPlugInManagerError(string pluginError, string info)
		{
			OnError(null, pluginError + " [" + info + "]");
			return true;
		}

		/// <summary>
		/// A plug-in parameter (a data sink client, a hash matrix) is named by the plug-in's name,
		/// a control parameter by the control's name; other types are converted from the text.
		/// </summary>
		public object ResolvePluginType(FlexPlugInHandler flexPlugInHandler, string name, Type type)
		{
			if(typeof(FlexPlugInBase).IsAssignableFrom(type))
			{
				PlugInControl plugInControl = name == null ? null : m_plugInControlList.Find(name);
				return plugInControl == null ? null : plugInControl.FlexPlugInHandler.FlexPlugIn;
			}
			if(typeof(Control).IsAssignableFrom(type))
			{
				FlexControl.FlexControl flexControl = name == null ? null : FindFlexControl(name);
				return flexControl == null ? null : flexControl.Control;
			}
			return FlexArg.ResolveType(name, type, m_flexPlugInManager.CultureInfo);
		}

		public string EnsolvePluginType(FlexPlugInHandler flexPlugInHandler, object value, Type type)
		{
			return FlexArg.EnsolveType(value, type, m_flexPlugInManager.CultureInfo);
		}

		// ---- remote requests (FlexPlugInFlexGUI.HandleRequest) ----

		/// <summary>
		/// Runs the action named id, with the request's other arguments as its attributes.
		/// </summary>
		public string Execute(string id, FlexArgList argList)
		{
			FlexValue action = new FlexValue(m_flexTracing, FlexControl.FlexControl.XPATH_ACTION, id, null, new FlexAttributeList(null));
			foreach(FlexArg arg in argList)
			{
				action.FlexAttributeList.Add(new FlexValue(null, FlexControl.FlexControl.XPATH_ACTION, arg.Name, arg.Value, null));
			}
			return Execute(m_root, action, true);
		}

		public bool SetProperty(string id, FlexArgList argList, bool b_log)
		{
			FlexControl.FlexControl flexControl = FindFlexControl(id);
			if(flexControl == null)
			{
				OnError(null, "Unknown control '" + id + "' used in property setting.");
				return false;
			}
			bool b_ok = true;
			foreach(FlexArg arg in argList)
			{
				if(arg.Name != FlexControl.FlexControl.XPATH_NAME && !flexControl.SetProperty(arg.Name, arg.Value, b_log))
				{
					OnError(flexControl, "Unknown property '" + arg.Name + "' or invalid property value '" + arg.Value + "'.");
					b_ok = false;
				}
			}
			return b_ok;
		}

		/// <summary>
		/// Sets a variable; b_create adds it when it does not exist yet, b_log traces the change.
		/// </summary>
		public bool SetVariable(string name, string val, bool b_create, bool b_log)
		{
			FlexValue variable = m_variableList.Find(FlexControl.FlexControl.XPATH_VARIABLE, name);
			if(variable == null)
			{
				if(!b_create)
				{
					OnError(null, "Unknown variable '" + name + "'.");
					return false;
				}
				variable = m_variableList.Add(name, null, null, m_flexTracing);
			}
			FlexTracing flexTracing = variable.FlexTracing;
			if(!b_log)
			{
				variable.FlexTracing = null;
			}
			variable.Value = val;
			variable.FlexTracing = flexTracing;
			return true;
		}

		public void ActivateVariant(string name)
		{
			m_flexTracing.TraceVariant(m_root, name);
			FlexValue variant = new FlexValue(null, FlexControl.FlexControl.XPATH_VARIANT, name, null, null);
			foreach(FlexControl.FlexControl flexControl in m_root.Childs)
			{
				flexControl.ActivateVariant(variant);
			}
		}

		public bool CallFunction(string name, bool b_log)
		{
			FlexTask function = (FlexTask) m_functionList.Find(FlexControl.FlexControl.XPATH_FUNCTION, name);
			if(function == null)
			{
				OnError(null, "Unknown function '" + name + "'.");
				return false;
			}
			if(b_log)
			{
				m_flexTracing.TraceFunction(m_root, name);
			}
			int breaks = 0;
			return function.Handle(m_root, ref breaks, false, b_log);
		}

		public string GetVariableStringValue(string name)
		{
			return m_variableList.Find(name, m_flexTracing).Value;
		}

		public bool GetVariableBoolValue(string name)
		{
			return FlexControl.FlexControl.XPATH_TRUE == ("" + GetVariableStringValue(name)).ToLower();
		}

		public int GetVariableIntValue(string name)
		{
			int val;
			return int.TryParse(GetVariableStringValue(name), out val) ? val : 0;
		}

		/// <summary>
		/// A hexadecimal value, with or without "0x" in front.
		/// </summary>
		public int GetVariableHexValue(string name)
		{
			return Convert.ToInt32(GetVariableStringValue(name), 16);
		}
	}
}
