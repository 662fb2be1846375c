using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Xml.XPath;
using FlexControl;
using FlexInterop;
using FlexPlugIn;

namespace FlexGUI
{
	/// <summary>
	/// The core of the program: reads the global and gui sections of a flexgui file, holds the
	/// variables, functions, fonts, defaults and forms, and serves every control, the plug-in
	/// handlers and the plug-in manager.
	/// </summary>
	public partial class FlexGUI : IFlexControl, IFlexPlugInHandler, FlexPlugInManager.IFlexPlugInManager
	{
		private FlexTracing			m_flexTracing;
		private FlexVariableList	m_variableList;
		private FlexValueList		m_functionList;
		private FlexValueList		m_propertyDefaultList;
		private FlexValueList		m_triggerDefaultList;
		private FlexValueList		m_triggerList;
		private ArrayList			m_fontList;
		private ArrayList			m_formList;
		private ArrayList			m_mainFormList;
		private FlexControl.FlexControl m_root;
		private FlexPlugInManager.FlexPlugInManager m_flexPlugInManager;
		private PlugInControlList	m_plugInControlList;
		private string				m_mainFormName;
		private int					m_numberOfControls;
		private bool				m_b_closing;

		public int					NumberOfControls		{ get { return m_numberOfControls; } set { m_numberOfControls = value; } }
		public ArrayList			MainFormList			{ get { return m_mainFormList; } }
		public FlexControl.FlexControl RootFlexControl		{ get { return m_root; } }
		public ArrayList			FlexFormList			{ get { return m_formList; } }
		public FlexValueList		FlexPropertyDefaultList	{ get { return m_propertyDefaultList; } }
		public FlexVariableList		FlexVariableList		{ get { return m_variableList; } }
		public FlexValueList		FlexTriggerDefaultList	{ get { return m_triggerDefaultList; } }
		public FlexValueList		FlexTriggerList			{ get { return m_triggerList; } }
		public FlexValueList		FlexFunctionList		{ get { return m_functionList; } }
		public FlexTracing			FlexTracing				{ get { return m_flexTracing; } }
		public bool					IsClosing				{ get { return m_b_closing; } }
		public FlexControl.FlexControl LastMouseLeft		{ get; set; }
		public FlexControl.FlexControl LastMouseRight		{ get; set; }
		public FlexControl.FlexControl LastMouseMiddle		{ get; set; }
		public FlexPlugInManager.FlexPlugInManager FlexPlugInManager { get { return m_flexPlugInManager; } }
		public PlugInControlList	PlugInControlList		{ get { return m_plugInControlList; } }

		/// <summary>
		/// The tracing exists before the first control is made, since every control reads it.
		/// </summary>
		public FlexGUI(XPathNodeIterator flexgui, XPathNodeIterator tracing)
		{
			m_variableList			= new FlexVariableList();
			m_functionList			= new FlexValueList();
			m_propertyDefaultList	= new FlexValueList();
			m_triggerDefaultList	= new FlexValueList();
			m_triggerList			= new FlexValueList();
			m_fontList				= new ArrayList();
			m_formList				= new ArrayList();
			m_mainFormList			= new ArrayList();

			// The reserved variables have no tracing: tracing writes them, and would trace itself.
			m_variableList.Add(FlexControl.FlexControl.VARIABLE_TRACING, null, null, null);
			m_variableList.Add(FlexControl.FlexControl.VARIABLE_CONTROL, null, null, null);
			m_flexTracing = new FlexTracing(this, tracing);
			m_variableList.Add(FlexControl.FlexControl.VARIABLE_MOUSEX, "0", null, null);
			m_variableList.Add(FlexControl.FlexControl.VARIABLE_MOUSEY, "0", null, null);

			m_flexPlugInManager = new FlexPlugInManager.FlexPlugInManager(this, this, CultureInfo.InvariantCulture);
			m_plugInControlList = new PlugInControlList(this);
			m_mainFormName = FlexXML.FlexXML.GetAttributeString(flexgui, FlexControl.FlexControl.XPATH_MAINFORM, null);
			m_root = new FlexControl.FlexControl(null, null, false, null, this, false);
			PlugInCreateRemote();
		}

		public void ReadGlobalSection(XPathNodeIterator iter)
		{
			try
			{
				XPathNodeIterator child = iter.Current.Select("*");
				while(child.MoveNext())
				{
					switch(child.Current.Name)
					{
						case FlexControl.FlexControl.XPATH_VARIABLE:
						{
							FlexValue variable = new FlexValue(m_flexTracing);
							variable.Init(child);
							// Find adds a variable that does not exist yet.
							FlexValue found = m_variableList.Find(FlexControl.FlexControl.DeFormat(this, null, variable.Name), m_flexTracing);
							found.Value = FlexControl.FlexControl.DeFormat(this, null, variable.Value);
							if(variable.FlexValueConfig != null)
							{
								found.FlexValueConfig = variable.FlexValueConfig;
								variable.FlexValueConfig.FlexValue = found;
							}
							break;
						}
						case FlexControl.FlexControl.XPATH_FUNCTION:
							m_functionList.Add(new FlexTask(null, null, null, null), child);
							break;
						case FlexControl.FlexControl.XPATH_EVENT:
							m_triggerList.Add(new FlexTask(null, null, null, null), child);
							break;
						case FlexControl.FlexControl.XPATH_EVENTDEFAULT:
							m_triggerDefaultList.Add(new FlexTask(null, null, null, null), child);
							break;
						case FlexControl.FlexControl.XPATH_PROPERTYDEFAULT:
							m_propertyDefaultList.Add(new FlexValue(null), child);
							break;
						case FlexControl.FlexControl.XPATH_FONT:
							m_fontList.Add(new FlexFont(child, this));
							break;
						case FlexControl.FlexControl.XPATH_PLUGIN:
							// The manager reports what it can't take.
							m_flexPlugInManager.AddPlugInType(child.Clone());
							break;
						case FlexControl.FlexControl.XPATH_USERCONFIG:
							ReadUserConfigSection(child);
							break;
						case FlexControl.FlexControl.XPATH_INCLUDE:
							ProcessIncludes(child, new IncludeDelegate(this.ReadGlobalSection), FlexControl.FlexControl.XPATH_GLOBAL);
							break;
						case FlexControl.FlexControl.XPATH_FOR:
							ProcessStaticForLoops(child, new StaticForLoopDelegate(this.ReadGlobalSection));
							break;
					}
				}
			}
			catch(Exception e)
			{
				OnError(null, e);
			}
		}

		/// <summary>
		/// The command line comes last: saved user settings are read first, then the name=value
		/// pairs override both.
		/// </summary>
		public void OverrideVariables(FlexValueList list)
		{
			UserConfigLoad();
			if(list != null)
			{
				m_variableList.SetValues(list, m_flexTracing);
			}
		}

		public void ReadGuiSection(XPathNodeIterator iter, FlexControl.FlexControl parent)
		{
			new FlexControl.FlexControl(iter.Clone(), null, false, parent != null ? parent : m_root, this, false);
			foreach(FlexForm form in m_formList)
			{
				if(form.FlexControl.Name == m_mainFormName && !m_mainFormList.Contains(form))
				{
					m_mainFormList.Add(form);
				}
			}
		}

		public void Dispose()
		{
			m_b_closing = true;
			DisposeActions();
			m_root.Dispose();
			m_flexPlugInManager.Dispose();
			m_flexTracing.Dispose();
		}

		public FlexControl.FlexControl FindFlexControl(string name)
		{
			return m_root == null ? null : FindFlexControl(m_root, name);
		}

		private static FlexControl.FlexControl FindFlexControl(FlexControl.FlexControl flexControl, string name)
		{
			if(flexControl.Name == name)
			{
				return flexControl;
			}
			foreach(FlexControl.FlexControl child in flexControl.Childs)
			{
				FlexControl.FlexControl found = FindFlexControl(child, name);
				if(found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// An include names another flexgui file by its "file" attribute; each of its sections
		/// named element is handed to the delegate. Returns the file, or null when it can't be read.
		/// </summary>
		public string ProcessIncludes(XPathNodeIterator iter, IncludeDelegate includeDelegate, string element)
		{
			string file = FlexControl.FlexControl.DeFormat(this, null, FlexXML.FlexXML.GetAttributeString(iter, FlexControl.FlexControl.XPATH_FILE, null));
			try
			{
				XPathNodeIterator sections = new XPathDocument(file).CreateNavigator().Select(FlexControl.FlexControl.XPATH_FLEXGUI + "/" + element);
				while(sections.MoveNext())
				{
					includeDelegate(sections.Clone());
				}
				return file;
			}
			catch(Exception e)
			{
				OnError(null, "Can't include file '" + file + "'. [" + e.Message + "]");
			}
			return null;
		}

		/// <summary>
		/// Runs the delegate on the for element once per index value (start to stop inclusive), with
		/// the index variable set, so that %[index] in names and values comes out unique.
		/// </summary>
		public void ProcessStaticForLoops(XPathNodeIterator iter, StaticForLoopDelegate staticForLoopDelegate)
		{
			FlexValueList attributes = new FlexAttributeList(iter);
			FlexValue index = m_variableList.Find(attributes[FlexControl.FlexControl.XPATH_FOR, FlexControl.FlexControl.XPATH_INDEX], m_flexTracing);
			int start = FlexControl.FlexControl.DeFormat(this, null, attributes[FlexControl.FlexControl.XPATH_FOR, FlexControl.FlexControl.XPATH_START], 0);
			int stop = FlexControl.FlexControl.DeFormat(this, null, attributes[FlexControl.FlexControl.XPATH_FOR, FlexControl.FlexControl.XPATH_STOP], 0);
			int step = FlexControl.FlexControl.DeFormat(this, null, attributes[FlexControl.FlexControl.XPATH_FOR, FlexControl.FlexControl.XPATH_STEP], 1);
			for(int i = start; i <= stop; i += step)
			{
				if(index != null)
				{
					index.Value = i.ToString();
				}
				staticForLoopDelegate(iter.Clone());
			}
		}

		public void OnError(FlexControl.FlexControl flexControl, string error)
		{
			string text = (flexControl != null) ? "Control '" + flexControl.Name + "': " + error : error;
			if(m_flexTracing != null)
			{
				m_flexTracing.TraceError(flexControl, error);
			}
			Console.Error.WriteLine("FlexGUI error: " + text);
			MethodInvoker show = delegate { MessageBox.Show(null, text, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error); };
			if(m_invoker != null && m_invoker.InvokeRequired)
			{
				// A box of another thread would drive the display beside the GUI thread (a hang under
				// Mono), so it opens on the GUI thread and the reporting thread waits until it is
				// closed; not once the program closes, nor while the GUI thread, itself waiting (a
				// plug-in's Stop that joins this thread), has not opened it within 2 s.
				bool b_open = false;
				IAsyncResult box = m_invoker.BeginInvoke((MethodInvoker) delegate { b_open = true; show(); });
				for(int i = 0; !box.AsyncWaitHandle.WaitOne(100) && !m_b_closing && (b_open || i < 20); i++)
				{
				}
				return;
			}
			show();
		}

		public void OnError(FlexControl.FlexControl flexControl, Exception exc)
		{
			OnError(flexControl, "Exception error: [" + exc.ToString() + "]");
		}

		public FlexFont FindFont(string name)
		{
			foreach(FlexFont flexFont in m_fontList)
			{
				if(flexFont.Name == name)
				{
					return flexFont;
				}
			}
			return null;
		}

		/// <summary>
		/// What %[...] reads: "control.property" (or "this.property"), a built-in variable, or a
		/// variable.
		/// </summary>
		public string GetReferenceValue(FlexControl.FlexControl flexControl, string attribute)
		{
			int dot = attribute.IndexOf('.');
			if(dot > 0)
			{
				string name = attribute.Substring(0, dot);
				FlexControl.FlexControl named = (FlexControl.FlexControl.XPATH_THIS == name) ? flexControl : FindFlexControl(name);
				if(named != null)
				{
					object val = named.GetProperty(attribute.Substring(dot + 1));
					if(val is bool)
					{
						return (bool) val ? FlexControl.FlexControl.XPATH_TRUE : FlexControl.FlexControl.XPATH_FALSE;
					}
					return (val != null) ? val.ToString() : "";
				}
			}
			DateTime now = DateTime.Now;
			switch(attribute)
			{
				case FlexControl.FlexControl.VARIABLE_SCREENWIDTH:	return Screen.PrimaryScreen.Bounds.Width.ToString();
				case FlexControl.FlexControl.VARIABLE_SCREENHEIGHT:	return Screen.PrimaryScreen.Bounds.Height.ToString();
				case FlexControl.FlexControl.VARIABLE_CWD:			return Environment.CurrentDirectory;
				case FlexControl.FlexControl.VARIABLE_NAME:			return Environment.MachineName;
				case FlexControl.FlexControl.VARIABLE_IP:			return GetNetworkAddress(true);
				case FlexControl.FlexControl.VARIABLE_MAC:			return GetNetworkAddress(false);
				case FlexControl.FlexControl.VARIABLE_CPUID:		return GetCpuId();
				case FlexControl.FlexControl.VARIABLE_YEAR:			return now.Year.ToString();
				case FlexControl.FlexControl.VARIABLE_MONTH:		return now.Month.ToString();
				case FlexControl.FlexControl.VARIABLE_DAY:			return now.Day.ToString();
				case FlexControl.FlexControl.VARIABLE_HOUR:			return now.Hour.ToString();
				case FlexControl.FlexControl.VARIABLE_MINUTE:		return now.Minute.ToString();
				case FlexControl.FlexControl.VARIABLE_SECOND:		return now.Second.ToString();
			}
			string value = GetVariableStringValue(attribute);
			return (value != null) ? value : "";
		}

		/// <summary>
		/// The IPv4 address, or the MAC address, of the first network interface that is up and
		/// is not the loopback.
		/// </summary>
		private static string GetNetworkAddress(bool b_ip)
		{
			foreach(NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
			{
				if(ni.OperationalStatus != OperationalStatus.Up || ni.NetworkInterfaceType == NetworkInterfaceType.Loopback)
				{
					continue;
				}
				if(!b_ip)
				{
					return ni.GetPhysicalAddress().ToString();
				}
				foreach(UnicastIPAddressInformation address in ni.GetIPProperties().UnicastAddresses)
				{
					if(address.Address.AddressFamily == AddressFamily.InterNetwork)
					{
						return address.Address.ToString();
					}
				}
			}
			return "";
		}

		private string GetCpuId()
		{
			try
			{
				foreach(System.Management.ManagementObject mo in new System.Management.ManagementObjectSearcher("select ProcessorId from Win32_Processor").Get())
				{
					return mo["ProcessorId"].ToString();
				}
			}
			catch(Exception e)
			{
				OnError(null, "The processor id can't be read on this host. [" + e.Message + "]");
			}
			return "";
		}

		/// <summary>
		/// Runs the trigger whose name matches; where the control has none, the event defaults of
		/// the control, its parents and the global section are searched, then the global events.
		/// </summary>
		public bool HandleEvent(FlexControl.FlexControl flexControl, FlexValueList flexTriggerList, string name, FlexArgList eventArgs, string info, bool b_log)
		{
			if(b_log && m_flexTracing != null)
			{
				m_flexTracing.TraceEvent(flexControl, name, info);
			}
			// A control that passes no trigger list (FlexDataGridView's row events) means its own.
			if(flexTriggerList == null && flexControl != null)
			{
				flexTriggerList = flexControl.TriggerList;
			}
			FlexTask task = FindTrigger(flexTriggerList, name);
			// The tracing triggers have no defaults.
			if(flexTriggerList != m_flexTracing.TriggerList)
			{
				for(FlexControl.FlexControl up = flexControl; task == null && up != null; up = up.Parent)
				{
					task = FindTrigger(up.TriggerDefaultList, name);
				}
				if(task == null)
				{
					task = FindTrigger(m_triggerDefaultList, name);
				}
				if(task == null)
				{
					task = FindTrigger(m_triggerList, name);
				}
			}
			if(task == null)
			{
				return false;
			}
			if(eventArgs != null)
			{
				foreach(FlexArg arg in eventArgs)
				{
					m_variableList.Find(arg.Name, m_flexTracing).Value = arg.Value;
				}
			}
			int breaks = 0;
			task.Handle(flexControl != null ? flexControl : m_root, ref breaks, false, b_log);
			// The handler answers through the argument variables (the shtml event of the lewis plug-in).
			if(eventArgs != null)
			{
				foreach(FlexArg arg in eventArgs)
				{
					arg.ValueOut = m_variableList.Find(arg.Name, m_flexTracing).Value;
				}
			}
			return true;
		}

		private static FlexTask FindTrigger(FlexValueList triggerList, string name)
		{
			if(triggerList != null)
			{
				foreach(FlexValue trigger in triggerList)
				{
					if(trigger is FlexTask && trigger.Name == name)
					{
						return (FlexTask) trigger;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// An action named "plugin.Method" calls the method of that plug-in with the action's other
		/// attributes as named arguments; any other name is a built-in action.
		/// </summary>
		public string Execute(FlexControl.FlexControl flexControl, FlexValue flexAction, bool b_log)
		{
			try
			{
				string name = FlexControl.FlexControl.DeFormat(this, flexControl, flexAction.Name);
				FlexValueList parameters = new FlexValueList();
				ArrayList names = new ArrayList();
				ArrayList values = new ArrayList();
				foreach(FlexValue attribute in flexAction.ResolveAttributeList(flexControl))
				{
					if(attribute.Name != FlexControl.FlexControl.XPATH_NAME && attribute.Name != FlexControl.FlexControl.XPATH_RETURN)
					{
						parameters.Add(attribute);
						names.Add(attribute.Name);
						values.Add(attribute.Value);
					}
				}
				if(b_log)
				{
					m_flexTracing.TraceAction(flexControl, name, names, values);
				}
				int dot = name.IndexOf('.');
				if(dot > 0)
				{
					return PlugInExecute(name.Substring(0, dot), name.Substring(dot + 1), parameters);
				}
				return ExecuteAction(flexControl, name, parameters);
			}
			catch(Exception e)
			{
				OnError(flexControl, e);
			}
			return null;
		}
	}
}
