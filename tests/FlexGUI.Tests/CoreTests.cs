/*
 * Runs small FlexGUI documents through GuiRunner and checks the core engine: functions and
 * variables on a click, a missing root or main form, errors raised off the GUI thread,
 * command-line overrides, include and static for, variants with defaults, and the trace file. Run
 * loads a document, calls the callback with the gui and its main form, and returns false when the
 * document can't be loaded. Load leaves the gui open, and the test disposes it. Error messages
 * collect in runner.Messages in the order they are raised.
 */
using System;
using System.IO;
using System.Windows.Forms;
using FlexControl;
using Xunit;

namespace FlexGUI.Tests
{
  public class CoreTests
  {
    /// <summary>
    /// count starts at 1, and inc adds one through the #[...] expression and writes it into the
    /// label through the $[...] format. So one click gives count 2 and label text n=2.
    /// </summary>
    const string Clicker = @"<flexgui mainform='main'>
  <global>
    <variable name='count' value='1'/>
    <function name='inc'>
      <variable name='count' value='#[%[count]+1]'/>
      <property name='lbl' text='$[n={0},%[count]]'/>
    </function>
  </global>
  <gui>
    <form name='main' text='T' width='300' height='200'>
      <label name='lbl' text='none' x='1' y='1' width='100' height='20'/>
      <button name='btn' text='go' x='1' y='30' width='80' height='20'>
        <event name='click'><function name='inc'/></event>
      </button>
    </form>
  </gui>
</flexgui>";

    [Fact]
    public void ButtonClickRunsFunctionThatSetsVariableAndLabel()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        string count = null, text = null, formName = null;
        Assert.True(runner.Run(Clicker, (gui, main) =>
        {
          formName = main.FlexControl.Name;
          ((Button)gui.FindFlexControl("btn").Control).PerformClick();
          count = gui.GetReferenceValue(null, "count");
          text = gui.GetReferenceValue(null, "lbl.text");
        }));
        Assert.Equal("main", formName);
        Assert.Equal("2", count);
        Assert.Equal("n=2", text);

        // A button whose children come from a static for still runs its click once.
        Assert.True(runner.Run(Clicker.Replace("<event name='click'>", "<for index='j' start='1' stop='2'><label name='l%[j]'/></for><event name='click'>"), (gui, main) =>
        {
          ((Button)gui.FindFlexControl("btn").Control).PerformClick();
          count = gui.GetReferenceValue(null, "count");
        }));
        Assert.Equal("2", count);
        Assert.Empty(runner.Messages);
      }
    }

    [Fact]
    public void MissingFlexguiElementAndMissingMainFormAreReported()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        // Both loads fail, and their messages land in runner.Messages in run order, which the
        // index checks below rely on.
        Assert.False(runner.Run("<other/>", null));
        Assert.False(runner.Run("<flexgui mainform='nothere'><gui><form name='main'/></gui></flexgui>", null));
        Assert.Contains("Can't find element <flexgui>", runner.Messages[0]);
        Assert.Contains("Can't find attribute 'mainform'", runner.Messages[1]);
      }
    }

    [Fact]
    public void AnErrorOfAnotherThreadOpensItsBoxOnTheGuiThreadAndTheThreadWaitsForIt()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        FlexGUI gui = runner.Load(Clicker);
        int seen = -1;
        // The thread records the message count once OnError returns to it.
        System.Threading.Thread reporter = new System.Threading.Thread(() => { gui.OnError(null, "from a thread"); seen = runner.Messages.Count; });
        reporter.Start();
        // After 300 ms the thread is still blocked, because its box needs the GUI thread, which
        // this test holds until it pumps.
        Assert.False(reporter.Join(300));
        while (reporter.IsAlive) GuiRunner.Pump();
        Assert.Equal(new[] { "from a thread" }, runner.Messages);
        // A count of 1 shows the message was recorded before OnError returned on the other thread.
        Assert.Equal(1, seen);
        gui.Dispose();
      }
    }

    [Fact]
    public void CommandLineOverridesGlobalVariable()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        string count = null, year = null;
        Assert.True(runner.Run(Clicker, (gui, main) =>
        {
          count = gui.GetReferenceValue(null, "count");
          year = gui.GetReferenceValue(null, "_year");
        }, "count=41"));
        Assert.Equal("41", count);
        // _year is filled by the engine without being declared in the document.
        Assert.Equal(DateTime.Now.Year.ToString(), year);
      }
    }

    [Fact]
    public void IncludeAndStaticForCreateTheControlsTheyName()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        // inc.xml is written to the runner's folder and included both in global and inside the
        // form, where its label becomes a control.
        runner.Write("inc.xml", @"<flexgui><global><variable name='fromInclude' value='yes'/></global>
          <gui><label name='lblIncluded' text='%[fromInclude]'/></gui></flexgui>");
        FlexGUI gui = runner.Load(@"<flexgui mainform='main'>
  <global><include file='inc.xml'/><for index='k' start='1' stop='2'><variable name='v%[k]' value='#[%[k]*10]'/></for></global>
  <gui><form name='main'>
    <include file='inc.xml'/>
    <for index='i' start='1' stop='5' step='2'><button name='b%[i]' text='%[i]' x='#[%[i]*10]'/></for>
  </form></gui></flexgui>");
        // The global for runs k=1 and 2, so v2 is 2*10.
        Assert.Equal("20", gui.GetReferenceValue(null, "v2"));
        Assert.Equal("yes", gui.GetReferenceValue(null, "lblIncluded.text"));
        Assert.NotNull(gui.FindFlexControl("b1"));
        // i runs 1, 3, 5 with step 2, so b3.x is 3*10 and no b2 is created.
        Assert.Equal("30", gui.GetReferenceValue(null, "b3.x"));
        Assert.NotNull(gui.FindFlexControl("b5"));
        Assert.Null(gui.FindFlexControl("b2"));
        Assert.Empty(runner.Messages);
        gui.Dispose();
      }
    }

    [Fact]
    public void VariantChangesPropertiesAndDefaultsApply()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        // The default text applies only to labels without their own text. A variant named in an
        // event switches both the default text and the label's own text.
        FlexGUI gui = runner.Load(@"<flexgui mainform='main'>
  <global>
    <propertydefault name='label' text='default'><variant name='night' text='dark'/></propertydefault>
    <eventdefault name='click'><variable name='clicked' value='%[this.text]'/></eventdefault>
  </global>
  <gui><form name='main'>
    <label name='plain'/>
    <label name='own' text='day'><variant name='night' text='moon'/></label>
    <button name='btn'><event name='click'><variant name='night'/></event></button>
    <button name='other' text='O'/>
  </form></gui></flexgui>");
        Assert.Equal("default", gui.GetReferenceValue(null, "plain.text"));
        Assert.Equal("day", gui.GetReferenceValue(null, "own.text"));
        gui.FindFlexControl("btn").HandleEvent(null, "click", null, "", true);
        Assert.Equal("dark", gui.GetReferenceValue(null, "plain.text"));
        Assert.Equal("moon", gui.GetReferenceValue(null, "own.text"));
        // other has no click event of its own, so the eventdefault runs, and this.text gives O.
        gui.FindFlexControl("other").HandleEvent(null, "click", null, "", true);
        Assert.Equal("O", gui.GetReferenceValue(null, "clicked"));
        gui.Dispose();
      }
    }

    [Fact]
    public void TraceFileRecordsWhatTracingAsksFor()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        // Tracing asks for events, variables and errors but not actions, and writes no date or
        // time.
        Assert.True(runner.Run(@"<flexgui mainform='main'>
  <tracing file='trace.xml' event='true' variable='true' error='true' date='false' time='false'/>
  <global><variable name='x' value='1'/></global>
  <gui><form name='main'><button name='btn'><event name='click'><variable name='x' value='2'/><property name='nothere' text='a'/></event></button></form></gui>
</flexgui>", (gui, main) => ((Button)gui.FindFlexControl("btn").Control).PerformClick()));
        string trace = File.ReadAllText(Path.Combine(runner.Dir, "trace.xml"));
        Assert.Contains("<event control=\"btn\" name=\"click\"", trace);
        Assert.Contains("<variable name=\"x\" value=\"2\"/>", trace);
        // Setting a property on an unknown control is traced as an error.
        Assert.Contains("Unknown control 'nothere'", trace);
        Assert.DoesNotContain("<action", trace);
        // The trace ends with the root closing tag, so the file is complete once Run returns.
        Assert.EndsWith("</flexgui>", trace.TrimEnd());
      }
    }
  }
}
