using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using FlexControl;

namespace FlexGUI.Tests
{
  /// <summary>
  /// Runs FlexGUI as the program does (FlexGUIApp.Go on a file), with a script run once the main
  /// form shows; message boxes (errors) are recorded and closed so that nothing waits on a user.
  /// </summary>
  public class GuiRunner : IDisposable
  {
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "flexgui-test-" + Guid.NewGuid().ToString("N"));
    public readonly List<string> Messages = new List<string>();
    readonly Timer m_timer = new Timer();
    // A tick does not come again while its handler runs, so the script has a timer of its own
    // and a message box it opens is still closed by m_timer.
    readonly Timer m_scriptTimer = new Timer();
    static readonly FieldInfo s_msgboxText = typeof(Form).Assembly.GetType("System.Windows.Forms.MessageBox+MessageBoxForm")
      .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);

    static GuiRunner()
    {
      // Unloading the tests aborts the threads still running, and a plug-in thread that is aborted
      // reports it in an error box, which can keep the test process from ending. So before that
      // the plug-ins' own threads get a moment to end, and a box still open is closed.
      AppDomain.CurrentDomain.DomainUnload += delegate
      {
        for (int i = 0; i < 30; i++)
        {
          try
          {
            foreach (Form box in MessageBoxes()) box.BeginInvoke((MethodInvoker)box.Close);
          }
          catch (Exception) { }
          System.Threading.Thread.Sleep(50);
        }
      };
    }

    public GuiRunner()
    {
      Directory.CreateDirectory(Dir);
      m_timer.Interval = 20;
      m_timer.Tick += delegate { CloseMessageBoxes(); };
      m_timer.Start();
      m_scriptTimer.Interval = 20;
      m_scriptTimer.Start();
    }

    public string Write(string name, string xml)
    {
      string path = Path.Combine(Dir, name);
      File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + xml);
      return path;
    }

    void CloseMessageBoxes()
    {
      foreach (Form box in MessageBoxes())
      {
        Messages.Add((box.InvokeRequired ? "(box of another thread) " : "") + (string)s_msgboxText.GetValue(box));
        box.Close();
      }
    }

    static List<Form> MessageBoxes()
    {
      return new List<Form>(OpenForms()).FindAll(form => s_msgboxText.DeclaringType.IsInstanceOfType(form));
    }

    static IEnumerable<Form> OpenForms()
    {
      foreach (Form form in Application.OpenForms) yield return form;
    }

    /// <summary>
    /// Starts FlexGUIApp.Go with args; script gets the running FlexGUI and its main form, then the
    /// main form is closed, which ends Go. Returns whether the main form was shown.
    /// </summary>
    public bool Run(string[] args, Action<FlexGUI, FlexForm> script)
    {
      bool b_shown = false;
      EventHandler tick = null;
      tick = delegate
      {
        foreach (Form form in OpenForms())
        {
          FlexForm main = form as FlexForm;
          if (main != null && main.IsMainForm && main.Visible && !b_shown)
          {
            b_shown = true;
            m_scriptTimer.Tick -= tick;
            try { script?.Invoke((FlexGUI)main.FlexControl.IFlexControl, main); }
            finally { main.Close(); }
            return;
          }
        }
      };
      m_scriptTimer.Tick += tick;
      string cwd = Environment.CurrentDirectory;
      Environment.CurrentDirectory = Dir;
      try { new FlexGUIApp().Go(args); }
      finally { Environment.CurrentDirectory = cwd; m_scriptTimer.Tick -= tick; }
      return b_shown;
    }

    public bool Run(string xml, Action<FlexGUI, FlexForm> script, params string[] args)
    {
      string path = Write("flexgui.xml", xml);
      List<string> all = new List<string>(args);
      all.Insert(0, path);
      return Run(all.ToArray(), script);
    }

    /// <summary>
    /// The FlexGUI of an XML file, read as FlexGUIApp.Go reads it, without showing a form.
    /// </summary>
    public FlexGUI Load(string xml)
    {
      System.Xml.XPath.XPathNodeIterator flexgui = new System.Xml.XPath.XPathDocument(Write("flexgui.xml", xml)).CreateNavigator().Select("flexgui");
      flexgui.MoveNext();
      System.Xml.XPath.XPathNodeIterator tracing = flexgui.Current.Select("tracing");
      string cwd = Environment.CurrentDirectory;
      Environment.CurrentDirectory = Dir;
      try
      {
        FlexGUI gui = new FlexGUI(flexgui, tracing.MoveNext() ? tracing : null);
        System.Xml.XPath.XPathNodeIterator section = flexgui.Current.Select("global");
        while (section.MoveNext()) gui.ReadGlobalSection(section);
        gui.OverrideVariables(null);
        section = flexgui.Current.Select("gui");
        while (section.MoveNext()) gui.ReadGuiSection(section, null);
        return gui;
      }
      finally { Environment.CurrentDirectory = cwd; }
    }

    /// <summary>
    /// Loads the file, clicks its button "btn" and lets the message boxes it opened be recorded.
    /// </summary>
    public FlexGUI Click(string xml)
    {
      FlexGUI gui = Load(xml);
      gui.FindFlexControl("btn").HandleEvent(null, "click", null, "", true);
      Pump();
      return gui;
    }

    /// <summary>
    /// A TCP port on 127.0.0.1 that nothing listens on now.
    /// </summary>
    public static int FreePort()
    {
      System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
      listener.Start();
      int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      return port;
    }

    /// <summary>
    /// Lets pending messages run, so a message box opened by a call is recorded and closed.
    /// </summary>
    public static void Pump()
    {
      for (int i = 0; i < 5; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
    }

    public void Dispose()
    {
      m_timer.Dispose();
      m_scriptTimer.Dispose();
      try { Directory.Delete(Dir, true); } catch { }
    }
  }
}
