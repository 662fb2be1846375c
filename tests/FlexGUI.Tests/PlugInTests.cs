/*
 * Tests how a FlexGUI form drives a plug-in class from this test assembly, loaded through the dll
 * and class the form XML names. Each test builds its form from one XML template and runs it
 * through GuiRunner, using Load or, to also fire the button's click actions, Click. Results are
 * read back as reference values and from the runner's collected messages. The tests cover method
 * actions with argument conversion, property access, out parameters, an event raised off the GUI
 * thread, an unknown plug-in type, and text requests handled by the built-in flexgui plug-in.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using FlexControl;
using FlexInterop;
using FlexPlugIn;
using Xunit;

namespace FlexGUI.Tests
{
  /// <summary>
  /// A plug-in loaded from FlexGUI.Tests.dll in bin/ by the program's own plug-in path.
  /// </summary>
  public class TestPlugIn : FlexPlugInBase
  {
    /// <summary>
    /// The handler and parent control go straight to the base class; m_iFlexPlugIn, used by Fire,
    /// is inherited from it.
    /// </summary>
    public TestPlugIn(IFlexPlugIn iFlexPlugIn, Control parentControl) : base(iFlexPlugIn, parentControl) { }
    public int Scale { get; set; } = 1;
    public string Last { get; set; }
    /// <summary>
    /// With Scale 1, Multiply(6, 1.5) gives 6 * 1.5 * 1 = 9, the value the first test expects in
    /// r1.
    /// </summary>
    public double Multiply(int a, double b) { return a * b * Scale; }
    public void Remember(string value) { Last = value; }
    /// <summary>
    /// Both outs come from the text split at spaces, so "a b" gives head "a" and tail "b".
    /// </summary>
    public void Split(string text, out string head, out string tail) { head = text.Split(' ')[0]; tail = text.Split(' ')[1]; }
    public void Fire(string text)
    {
      // The event is raised from a new thread, and Join waits for that call to return, so Fire
      // returns only after FlexGUI has been handed the event.
      Thread thread = new Thread(() => m_iFlexPlugIn.FlexPlugInEvent(this, "fired", new FlexArgList(null, "text", text), "fired"));
      thread.Start();
      thread.Join();
    }
  }

  class ThreadRecorder : ITracing
  {
    public int VariableThread;
    /// <summary>
    /// Only the trace of the variable "got" is kept: it stores the id of the thread that ran the
    /// assignment in the fired event's trigger.
    /// </summary>
    public void TraceVariable(string variable, string val, string xml) { if (variable == "got") VariableThread = Thread.CurrentThread.ManagedThreadId; }
    public void TraceControl(string control, string xml) { }
    public void TraceEvent(string name, string xml) { }
    public void TraceError(string error, string xml) { }
    public void TraceAction(string action, ArrayList paramNameList, ArrayList paramValueList, string xml) { }
    public void TraceProperty(string property, string val, string xml) { }
    public void TraceVariant(string variant, string xml) { }
    public void TraceFunction(string function, string xml) { }
  }

  public class PlugInTests
  {
    /// <summary>
    /// Global type 'test' names this assembly's file and TestPlugIn; instance 'calc' sets got from
    /// the fired event's text argument; label 'lbl' has variant 'night'; the button's click runs
    /// the markup passed in.
    /// </summary>
    static string Xml(string events) => @"<flexgui mainform='main'>
  <global>
    <plugin type='test'><dll>" + typeof(TestPlugIn).Assembly.Location + @"</dll><class>TestPlugIn</class></plugin>
    <function name='f'><variable name='fn' value='ran'/></function>
  </global>
  <gui><form name='main'>
    <plugin type='test' name='calc'>
      <event name='fired'><variable name='got' value='%[text]'/></event>
    </plugin>
    <label name='lbl' text='day'><variant name='night' text='moon'/></label>
    <button name='btn'><event name='click'>" + events + @"</event></button>
  </form></gui></flexgui>";

    [Fact]
    public void ActionCallsPlugInMethodWithConvertedArgumentsAndProperties()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        // The actions run in order; the last two name an unknown method and an unknown plug-in,
        // and each is reported as a message.
        FlexGUI gui = runner.Click(Xml(@"
          <action name='calc.Multiply' a='6' b='1.5' return='r1'/>
          <property name='calc' Scale='2'/>
          <action name='calc.Multiply' a='#[%[r1]+1]' b='0.25' return='r2'/>
          <variable name='scale' value='%[calc.Scale]'/>
          <action name='calc.Nothing'/>
          <action name='nobody.Multiply'/>"));
        Assert.Equal("9", gui.GetReferenceValue(null, "r1"));
        // r1 is 9, so a becomes 9 + 1 = 10, and with Scale now 2 the call gives 10 * 0.25 * 2 = 5.
        Assert.Equal("5", gui.GetReferenceValue(null, "r2"));
        Assert.Equal("2", gui.GetReferenceValue(null, "scale"));
        Assert.Contains(runner.Messages, m => m.Contains("Unknown method 'Nothing'"));
        Assert.Contains(runner.Messages, m => m.Contains("Unknown plugin 'nobody'"));
        // plugindump lists the plug-in's methods with their .NET type names, here Double and
        // Int32.
        Assert.Contains("method Double Multiply(Int32 a, Double b)", gui.Execute("plugindump", new FlexArgList()));
        // Out values go back to the arguments of their names, in whatever order these were given.
        FlexArgList args = new FlexArgList(null, "tail", "", "text", "a b", "head", "");
        // Invoke is called on the handler directly, outside any XML action.
        gui.PlugInControlList.Find("calc").FlexPlugInHandler.Invoke("Split", args);
        Assert.Equal("a|b", args.GetArgValueOut("head") + "|" + args.GetArgValueOut("tail"));
        gui.Dispose();
      }
    }

    [Fact]
    public void EventRaisedOnAnotherThreadRunsTriggerOnGuiThread()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        FlexGUI gui = runner.Load(Xml(""));
        ThreadRecorder recorder = new ThreadRecorder();
        gui.FlexTracing.SetDelegate(recorder);
        ((TestPlugIn)gui.PlugInControlList.Find("calc").FlexPlugInHandler.FlexPlugIn).Fire("hello");
        // Fire has returned after the worker raised the event, yet got is still empty: the trigger
        // waits until the GUI thread pumps messages.
        Assert.Equal("", gui.GetReferenceValue(null, "got"));
        GuiRunner.Pump();
        Assert.Equal("hello", gui.GetReferenceValue(null, "got"));
        // The assignment ran on this test thread, the form's GUI thread, not on the worker.
        Assert.Equal(Thread.CurrentThread.ManagedThreadId, recorder.VariableThread);
        gui.Dispose();
      }
    }

    [Fact]
    public void UnknownPlugInTypeIsReportedAndTheRestIsBuilt()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        // An element of a type that global does not declare is put in before the label.
        FlexGUI gui = runner.Load(Xml("").Replace("<label", "<plugin type='nothere' name='x'/><label"));
        Assert.Contains(runner.Messages, m => m.Contains("Unknown plugin type 'nothere'"));
        // Controls declared both after and before the unknown plug-in are still built.
        Assert.NotNull(gui.FindFlexControl("lbl"));
        Assert.NotNull(gui.PlugInControlList.Find("calc"));
        gui.Dispose();
      }
    }

    [Fact]
    public void RemoteRequestsOfEachKind()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        // Values in each request sit in square brackets: an action on a plug-in method, a
        // property, a variable, a function, and an event in control.event form. The last two
        // requests are malformed, one with an unbracketed value and one with no control/event
        // separator.
        FlexGUI gui = runner.Click(Xml(@"
          <action name='flexgui.HandleRequest' request=""action name='[calc.Remember] value='[remembered]""/>
          <action name='flexgui.HandleRequest' request=""property name='[lbl] text='[remote]""/>
          <action name='flexgui.HandleRequest' request=""variable name='[v] value='[7]""/>
          <action name='flexgui.HandleRequest' request=""function name='[f]""/>
          <action name='flexgui.HandleRequest' request=""event name='[calc.fired] text='[by event]""/>
          <action name='flexgui.HandleRequest' request=""variable name=x""/>
          <action name='flexgui.HandleRequest' request=""event name='[calc]""/>"));
        Assert.Equal("remembered", gui.GetReferenceValue(null, "calc.Last"));
        Assert.Equal("remote", gui.GetReferenceValue(null, "lbl.text"));
        Assert.Equal("7", gui.GetReferenceValue(null, "v"));
        // fn holds "ran" only because function f ran.
        Assert.Equal("ran", gui.GetReferenceValue(null, "fn"));
        Assert.Equal("by event", gui.GetReferenceValue(null, "got"));
        Assert.Contains(runner.Messages, m => m.Contains("Invalid command structure"));
        Assert.Contains(runner.Messages, m => m.Contains("Missing control/event separater"));
        // HandleRequest can also be called directly on the flexgui plug-in; this variant request
        // switches lbl to its variant night.
        gui.PlugInControlList.Find("flexgui").FlexPlugInHandler.FlexPlugIn.HandleRequest("variant name='[night]");
        Assert.Equal("moon", gui.GetReferenceValue(null, "lbl.text"));
        gui.Dispose();
      }
    }
  }
}
