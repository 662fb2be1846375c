/*
 * Tests FlexGUI's built-in actions by loading a small form whose button click event holds the
 * actions under test, then reading the results back from variables and control properties. Each
 * test runs in a GuiRunner whose Messages list gathers message boxes and error reports, so an
 * empty list means every action ran without complaint. Act sends further actions after the click
 * the way a remote request does, as a flat list of name and value pairs. Tests that touch the host
 * (processes, cursor, drive serials, shutdown) check either the real effect or the host's 'not
 * available' message.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FlexControl;
using Xunit;

namespace FlexGUI.Tests
{
  /// <summary>
  /// The built-in actions, run from the click event of a button; results land in variables.
  /// </summary>
  public class ActionTests
  {
    static string Xml(string actions)
    {
      // The label's animationstop event sets 'stopped', which the animation test polls; the
      // button's ping event sets 'pinged' for the event action.
      return @"<flexgui mainform='main'><gui><form name='main' width='300' height='200'>
  <textbox name='txt' text='ab' x='1' y='1' width='100' height='20' help='Type here'/>
  <label name='lbl' text='ball' x='1' y='30' width='40' height='20'>
    <event name='animationstop'><variable name='stopped' value='yes'/></event>
  </label>
  <button name='btn' x='1' y='60' width='80' height='20'>
    <event name='click'>" + actions + @"</event>
    <event name='ping'><variable name='pinged' value='yes'/></event>
  </button>
</form></gui></flexgui>";
    }

    /// <summary>
    /// Runs an action as a remote request does: name, then attribute names and values.
    /// </summary>
    static void Act(FlexGUI gui, string name, params string[] attributes)
    {
      FlexInterop.FlexArgList args = new FlexInterop.FlexArgList();
      // Attributes come in name/value pairs, so an odd count would index past the end of the
      // array.
      for (int i = 0; i < attributes.Length; i += 2) args.Add(new FlexInterop.FlexArg(attributes[i], attributes[i + 1]));
      gui.Execute(name, args);
    }

    static void AssertVariables(FlexGUI gui, params string[] namesAndValues)
    {
      // Names and expected values alternate, so namesAndValues[i] is looked up and compared with
      // namesAndValues[i + 1].
      for (int i = 0; i < namesAndValues.Length; i += 2)
        Assert.Equal(namesAndValues[i + 1], gui.GetReferenceValue(null, namesAndValues[i]));
    }

    [Fact]
    public void StringActions()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        FlexGUI gui = runner.Click(Xml(@"
<action name='regexp' p1='order 66 of 99' p2='(\d+) of (\d+)' return='match'/>
<action name='regexp' p1='order 66 of 99' p2='(\d+) of (\d+)' p3='2' return='group'/>
<action name='substring' p1='FlexGUI' p2='4' return='tail'/>
<action name='substring' p1='FlexGUI' p2='0' p3='4' return='head'/>
<action name='splitstring' p1='a;b;c' p2=';' p3='1' return='part'/>
<action name='splitstring' p1='a;b;c' p2=';' p3='7' return='none'/>
<action name='splitstring' p1='a,b,c' return='parts'/>
<action name='stringlength' p1='FlexGUI' return='length'/>
<action name='textappend' control='txt' p1='cd'/>"));
        // Traced: group 2 of '(\d+) of (\d+)' on 'order 66 of 99' is '99'; substring of 'FlexGUI'
        // from 4 is 'GUI'; part 7 of 'a;b;c' is an empty string, not an error; splitstring with no
        // separator on 'a,b,c' gives the count 3, so the comma is the default.
        AssertVariables(gui, "match", "66 of 99", "group", "99", "tail", "GUI", "head", "Flex",
          "part", "b", "none", "", "parts", "3", "length", "7", "txt.text", "abcd");
        Assert.Empty(runner.Messages);
      }
    }

    [Fact]
    public void ArithmeticActions()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        FlexGUI gui = runner.Click(Xml(@"
<action name='add' p1='1.5' p2='2' p3='3' return='add'/>
<action name='sub' p1='10' p2='3' p3='2' return='sub'/>
<action name='mul' p1='2' p2='3' p3='4' return='mul'/>
<action name='div' p1='7' p2='2' return='div'/>
<action name='sign' p1='-4' return='sign'/>
<action name='max' p1='3' p2='9' p3='4' return='max'/>
<action name='min' p1='3' p2='9' p3='-4' return='min'/>
<action name='randomnumber' p1='5' p2='5' return='random'/>
<action name='crc16' p1='AB' return='crc16'/>
<action name='crc32' p1='123456789' return='crc32'/>"));
        // Worked values: 1.5+2+3 = 6.5, 10-3-2 = 5, 2*3*4 = 24, 7/2 = 3.5 so division is not
        // integer, and a random number from 5 to 5 can only be 5.
        AssertVariables(gui, "add", "6.5", "sub", "5", "mul", "24", "div", "3.5", "sign", "-1",
          "max", "9", "min", "-4", "random", "5", "crc16", "0083", "crc32", "CBF43926");
        Assert.Empty(runner.Messages);
      }
    }

    [Fact]
    public void FileAndProgramActions()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        string dir = Path.Combine(runner.Dir, "a", "b");
        // invokestatic returns the exit code 3 of 'sh', invoke returns the pid of the started
        // process, and invokeembedded runs a program under the id 'embedded'.
        FlexGUI gui = runner.Click(Xml(@"
<action name='createdirectory' p1='" + dir + @"' return='dir'/>
<action name='invokestatic' p1='sh' p2='-c ""exit 3""' return='code'/>
<action name='invoke' p1='sleep' p2='30' id='sleeper' return='pid'/>
<action name='invokeembedded' p1='sleep' p2='30' id='embedded'/>"));
        AssertVariables(gui, "dir", dir, "code", "3");
        Assert.True(Directory.Exists(dir));
        // The pid from invoke names a live process, which must still be running before it is
        // killed.
        Process sleeper = Process.GetProcessById(int.Parse(gui.GetReferenceValue(null, "pid")));
        Assert.False(sleeper.HasExited);
        Act(gui, "kill", "id", "sleeper");
        Act(gui, "kill", "id", "embedded");
        Assert.True(sleeper.WaitForExit(2000));
        GuiRunner.Pump();
        // After pumping, no form of type ForegroundApplication may stay open, so killing
        // 'embedded' also closes the form that held it.
        Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), form => form.GetType().Name == "ForegroundApplication");
        Assert.Empty(runner.Messages);
        gui.Dispose();
      }
    }

    [Fact]
    public void DialogActions()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        Stopwatch watch = Stopwatch.StartNew();
        FlexGUI gui = runner.Click(Xml(@"
<action name='msgbox' p1='Hello there' p2='Title' p3='yesno' return='answer'/>
<action name='help' control='txt' return='help'/>
<action name='timeout' p1='300'/>"));
        // The 300 ms timeout action holds up the click, so the whole click takes at least that
        // long.
        Assert.True(watch.ElapsedMilliseconds >= 300);
        AssertVariables(gui, "help", "Type here");
        // The msgbox text and the help text of txt both land in Messages, in that order.
        Assert.Equal(new[] { "Hello there", "Type here" }, runner.Messages);
      }
    }

    [Fact]
    public void InputSimulationActions()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        runner.Click(Xml(@"
<action name='mouseshow' p1='false'/>
<action name='mouseshow' p1='true'/>
<action name='mousemovesim' p1='20' p2='30'/>
<action name='keysim' p1='x'/>
<action name='mouseclicksim'/>
<action name='mouserightclicksim'/>"));
        // Moving the cursor works on this host; the two click simulations do not and give one 'not
        // available' message each, while mouseshow and keysim add none.
        Assert.Equal(new Point(20, 30), Cursor.Position);
        Assert.Equal(2, runner.Messages.Count);
        Assert.All(runner.Messages, m => Assert.Contains("is not available on this host", m));
      }
    }

    [Fact]
    public void MovementAndAnimationActions()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        Point moved = Point.Empty, stopped = Point.Empty, animated = Point.Empty;
        Assert.True(runner.Run(Xml(@"
<action name='move' control='lbl' p1='5' p2='6'/>
<action name='moverelative' control='lbl' p1='10' p2='1'/>"), (gui, main) =>
        {
          Control lbl = gui.FindFlexControl("lbl").Control;
          // Clicks btn inside the run callback, while the form is live: move to (5,6), then
          // moverelative by (10,1), gives (15,7).
          gui.FindFlexControl("btn").HandleEvent(null, "click", null, "", true);
          moved = lbl.Location;
          // With an interval this long no further tick comes before stopanimation, so after
          // pumping the label is still at the first point of both ranges, (0,0).
          Act(gui, "startanimation", "control", "lbl", "x", "0,200", "y", "0,200", "steps", "10", "interval", "100000");
          Act(gui, "stopanimation", "control", "lbl");
          GuiRunner.Pump();
          stopped = lbl.Location;
          Act(gui, "startanimation", "control", "lbl", "y", "50,100,150", "direction", "90,45", "steps", "5,5", "interval", "0,0");
          // Gives up after 100 pumps if animationstop never sets 'stopped'.
          for (int i = 0; i < 100 && gui.GetReferenceValue(null, "stopped") != "yes"; i++) GuiRunner.Pump();
          animated = lbl.Location;
          // An endless animation with no time between its ticks still gives the GUI thread back.
          Act(gui, "startanimation", "control", "lbl", "x", "0,10", "y", "0,10", "steps", "10", "interval", "0", "repeatall", "-1");
          GuiRunner.Pump();
          Act(gui, "stopanimation", "control", "lbl");
        }));
        Assert.Equal(new Point(15, 7), moved);
        Assert.Equal(new Point(0, 0), stopped);
        Assert.Equal(new Point(50, 150), animated);
        Assert.Empty(runner.Messages);
      }
    }

    [Fact]
    public void SystemActions()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        // lock returns true when it takes the lock; after p2 false releases it the lock can be
        // taken again, so 'relocked' is also true.
        FlexGUI gui = runner.Click(Xml(@"
<action name='lock' p1='v' return='locked'/>
<action name='lock' p1='v' p2='false'/>
<action name='lock' p1='v' return='relocked'/>
<action name='event' control='btn' p1='ping'/>
<action name='driveserial' p1='C:'/>
<action name='shutdown' p1='reboot'/>"));
        AssertVariables(gui, "locked", "true", "relocked", "true", "pinged", "yes");
        // Only driveserial and shutdown report, each with a host message that names the control
        // and the action.
        Assert.Equal(2, runner.Messages.Count);
        Assert.Contains("The serial number of drive 'C:' can't be read on this host.", runner.Messages[0]);
        Assert.Equal("Control 'btn': Action 'shutdown' (Reboot) is not available on this host.", runner.Messages[1]);
      }
    }

    [Fact]
    public void ErrorsAreReported()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        // Each failing action adds its own message and the later actions still run, so the five
        // errors arrive in order.
        runner.Click(Xml(@"
<action name='div' p1='1' p2='0'/>
<action name='regexp' p1='x' p2='(x'/>
<action name='frobnicate'/>
<action name='invoke' p1='/no/such/program'/>
<action name='kill' id='nobody'/>"));
        Assert.Equal(5, runner.Messages.Count);
        Assert.Equal("Control 'btn': Division by zero in action 'div'.", runner.Messages[0]);
        Assert.StartsWith("Control 'btn': Invalid regular expression '(x'.", runner.Messages[1]);
        Assert.Equal("Control 'btn': Unknown action 'frobnicate'.", runner.Messages[2]);
        Assert.StartsWith("Control 'btn': Can't start program '/no/such/program'.", runner.Messages[3]);
        Assert.Equal("Control 'btn': No program was started with id 'nobody'.", runner.Messages[4]);
      }
    }
  }
}
