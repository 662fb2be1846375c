/*
 * Runs the conference plug-ins of FlexPlugInTms.dll inside a FlexGUI form against
 * ConferenceUnit.exe, a separate mono process listening on a free loopback port. Each test builds
 * the form XML with Xml, Button and Tms, loads it through GuiRunner, presses buttons with Click,
 * and polls with Until, which pumps the message loop while it waits. ConferenceUnit starts the
 * process, reads the port from its first output line, and collects every later line on a
 * background thread. Tests feed payloads in with Send and check what arrived with Received,
 * ReceivedEnding and Logged. Signal pauses and resumes the process, which breaks the link without
 * closing the socket.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace FlexGUI.Tests
{
  /// <summary>
  /// A unit stand-in (stubs/ConferenceUnit, or stubs/ConfideaUnit) on a free port of 127.0.0.1, with
  /// the lines it writes (what it received) kept.
  /// </summary>
  sealed class ConferenceUnit : IDisposable
  {
    readonly Process m_process;
    /// <summary>
    /// Every line the unit writes after the first. The reader thread adds to this list while the
    /// test thread searches it, so each access locks it.
    /// </summary>
    readonly List<string> m_lines = new List<string>();
    public readonly int Port;

    public ConferenceUnit(string program = "ConferenceUnit.exe")
    {
      // The program is looked up in the directory of the FlexGUI assembly, so it must be copied
      // there.
      string exe = Path.Combine(Path.GetDirectoryName(typeof(FlexGUI).Assembly.Location), program);
      // The argument 0 asks for a free port. The quotes keep a path with spaces as a single
      // argument.
      m_process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" 0")
        { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
      // This call blocks until the unit has written its first line, so Port is known before any
      // plug-in connects. Because the line is read before the reader thread starts, it never lands
      // in m_lines. If the process writes nothing, first is null and the next line throws.
      string first = m_process.StandardOutput.ReadLine();
      Port = int.Parse(first.Substring(first.LastIndexOf(':') + 1));
      // The thread is a background thread, so it cannot keep the test host alive. Its loop ends
      // when the process closes its standard output.
      new Thread(() => { string line; while ((line = m_process.StandardOutput.ReadLine()) != null) lock (m_lines) m_lines.Add(line); })
        { IsBackground = true }.Start();
    }

    /// <summary>Sends a payload to the plug-ins, framed by the stand-in.</summary>
    public void Send(string payload) { m_process.StandardInput.WriteLine(payload); m_process.StandardInput.Flush(); }

    /// <summary>
    /// Matches the whole line, so a payload that is only a prefix of a received one does not count.
    /// Frames with a wrong sum are logged as "bad", so they never match.
    /// </summary>
    public bool Received(string payload) { lock (m_lines) return m_lines.Contains("in " + payload); }

    /// <summary>
    /// For payloads whose beginning the test does not fix: any "in " line ending in end.
    /// </summary>
    public bool ReceivedEnding(string end) { lock (m_lines) return m_lines.Exists(l => l.StartsWith("in ") && l.EndsWith(end)); }

    /// <summary>
    /// Matches lines without the "in " prefix, such as "connected" and "disconnected".
    /// </summary>
    public bool Logged(string line) { lock (m_lines) return m_lines.Contains(line); }

    /// <summary>STOP freezes the unit (it answers nothing), CONT lets it go on.</summary>
    public void Signal(string signal) { Process.Start("kill", "-" + signal + " " + m_process.Id).WaitForExit(); }

    public void Dispose()
    {
      try
      {
        // A process left stopped by a failed test could not read end of input and exit, so it is
        // resumed first.
        Signal("CONT");
        // End of standard input makes the unit stop its listener and return.
        m_process.StandardInput.Close();
        // Waits up to 5 s and then kills the process. Any exception in these steps, such as a
        // process that has already exited, is ignored.
        if (!m_process.WaitForExit(5000)) m_process.Kill();
      }
      catch { }
    }
  }

  public class ConferenceTests
  {
    /// <summary>
    /// The path is internal, so other test classes can build forms with the same DLL.
    /// </summary>
    internal static readonly string s_dll = Path.Combine(Path.GetDirectoryName(typeof(FlexGUI).Assembly.Location), "FlexPlugInTms.dll");

    /// <summary>
    /// Builds a form with a plug-in named 'unit' whose connected and disconnected events set the
    /// variable link to up or down; most tests wait on that variable. The strings events and
    /// buttons are spliced in as raw XML. VoteControl and OptionID are declared empty here and read
    /// by the votingsingle event of a later test.
    /// </summary>
    static string Xml(string type, string cls, string events, string buttons) => @"<flexgui mainform='main'>
  <global>
    <plugin type='" + type + "'><dll>" + s_dll + "</dll><class>" + cls + @"</class></plugin>
    <variable name='VoteControl' value=''/><variable name='OptionID' value=''/>
  </global>
  <gui><form name='main'>
    <plugin type='" + type + @"' name='unit'>
      <event name='connected'><variable name='link' value='up'/></event>
      <event name='disconnected'><variable name='link' value='down'/></event>" + events + @"
    </plugin>
    <textbox name='log'/>" + buttons + @"
  </form></gui></flexgui>";

    internal static string Button(string name, string actions) => "<button name='" + name + "'><event name='click'>" + actions + "</event></button>";

    /// <summary>
    /// Raises the button's click handling directly, with no window input involved.
    /// </summary>
    internal static void Click(FlexGUI gui, string button) { gui.FindFlexControl(button).HandleEvent(null, "click", null, "", true); }

    /// <summary>Lets the GUI handle the plug-in's events until condition holds (false after timeout).</summary>
    internal static bool Until(Func<bool> condition, int timeout = 10000)
    {
      Stopwatch watch = Stopwatch.StartNew();
      while (!condition())
      {
        // The condition is evaluated at least once, and the timeout is checked only after a failed
        // check, so a wait can run up to one pass plus 20 ms past it.
        if (watch.ElapsedMilliseconds > timeout) return false;
        // Pumps the GUI's message queue between checks, so queued work on the GUI thread runs
        // during the wait.
        Application.DoEvents();
        Thread.Sleep(20);
      }
      return true;
    }

    /// <summary>
    /// Also reads control properties, as "log.text" does below.
    /// </summary>
    internal static string Var(FlexGUI gui, string name) => gui.GetReferenceValue(null, name);

    /// <summary>
    /// Appends a start button, pointed at the unit's port, and a send button that issues three
    /// commands after any buttons the caller passes in.
    /// </summary>
    static string Tms(string events, int port, string buttons = "") => Xml("tms5500", "FlexPlugInTms5500", events, buttons +
      Button("start", "<action name='unit.Start' config='127.0.0.1:" + port + "'/>") +
      Button("send", @"<action name='unit.SwitchMicrophone' id='5' micro='5' b_on='true'/>
        <property name='unit' VolumeFloor='20'/>
        <action name='unit.StartVoting' b_realtime='true' b_badge='false' b_secret='false' mode='2' votingItemTitle='x'/>"));

    [Fact]
    public void Tms5500ConnectsLosesTheLinkWhenTheUnitStopsAnsweringAndReconnects()
    {
      using (ConferenceUnit unit = new ConferenceUnit())
      using (GuiRunner runner = new GuiRunner())
      {
        FlexGUI gui = runner.Load(Tms("", unit.Port));
        Click(gui, "start");
        Assert.True(Until(() => Var(gui, "link") == "up"));
        Assert.True(Until(() => unit.Received("10I9999")));
        // While the process is frozen, no ACK comes back for the plug-in's live check, yet the
        // socket stays open.
        unit.Signal("STOP");
        Assert.True(Until(() => Var(gui, "link") == "down"));
        unit.Signal("CONT");
        // After CONT, the link comes back up without another click on start.
        Assert.True(Until(() => Var(gui, "link") == "up"));
        gui.Dispose();
      }
    }

    [Fact]
    public void Tms5500CommandsFromTheGuiArriveAsTheirFrames()
    {
      using (ConferenceUnit unit = new ConferenceUnit())
      using (GuiRunner runner = new GuiRunner())
      {
        FlexGUI gui = runner.Load(Tms("<event name='volumefloor'><variable name='floor' value='%[Volume]'/></event>", unit.Port));
        Click(gui, "start");
        Assert.True(Until(() => Var(gui, "link") == "up"));
        Click(gui, "send");
        // The stand-in logs a frame whose sum is wrong as "bad", so these are whole frames.
        Assert.True(Until(() => unit.Received("1g00051") && unit.Received("1X12") && unit.Received("1+1003")));
        // Checked once, right after the wait above, so this frame must arrive no later than the
        // last of those three.
        Assert.True(unit.Received("1o"));
        Assert.True(Until(() => Var(gui, "floor") == "12"));
        gui.Dispose();
      }
    }

    [Fact]
    public void Tms5500MessagesFromTheUnitRaiseTheirEvents()
    {
      using (ConferenceUnit unit = new ConferenceUnit())
      using (GuiRunner runner = new GuiRunner())
      {
        FlexGUI gui = runner.Load(Tms(@"
          <event name='micon'><variable name='on' value='%[Micro] %[Name]'/></event>
          <event name='micoff'><variable name='off' value='%[Micro] %[Name]'/></event>
          <event name='micmode'><variable name='mode' value='%[MicroMode]'/></event>
          <event name='votingmode'><variable name='vmode' value='%[VotingMode]'/></event>
          <event name='votingsingle'><variable name='vote' value='%[Panel]/%[Key]'/><action name='textappend' control='log' p1='%[VoteControl]=%[OptionID] '/></event>",
          unit.Port, Button("next", "<action name='unit.ChangeMicrophoneMode' change='1'/>")));
        Click(gui, "start");
        Assert.True(Until(() => Var(gui, "link") == "up"));
        unit.Send("1L0012:Smith");
        Assert.True(Until(() => Var(gui, "on") == "12 Smith"));
        unit.Send("1l0012");
        // The off payload carries only the microphone number, yet the event carries the name sent
        // with the on payload for that microphone.
        Assert.True(Until(() => Var(gui, "off") == "12 Smith"));
        unit.Send("1U01");
        Assert.True(Until(() => Var(gui, "mode") == "REQUEST"));
        // A step from the GUI goes to the next mode by its number.
        Click(gui, "next");
        Assert.True(Until(() => Var(gui, "mode") == "REQUEST_NO_CLEAR"));
        Assert.True(Until(() => unit.Received("1U02")));
        // A frame longer than one receive (2048 bytes) comes in two parts and is one event.
        string name = new string('a', 2100);
        unit.Send("1L0013:" + name);
        Assert.True(Until(() => Var(gui, "on") == "13 " + name));
        unit.Send("1VOTE1OF3");
        Assert.True(Until(() => Var(gui, "vmode") == "VOTE1OF3"));
        unit.Send("1F00073");
        Assert.True(Until(() => Var(gui, "vote") == "7/3"));
        // Real-time votes of frame 1: microphones 101 to 103, each an event of its own, queued from
        // the receive thread; under Mono they do not always reach the GUI thread in that order.
        unit.Send("1>01120" + new string('0', 97));
        // VoteControl and OptionID, declared empty in Xml, carry each vote's microphone and option
        // when textappend runs, which gives entries such as 101=1.
        Assert.True(Until(() => Var(gui, "log.text").Contains(" 101=1 ") && Var(gui, "log.text").Contains(" 102=2 ") && Var(gui, "log.text").Contains(" 103=0 ") && Var(gui, "log.text").Contains(" 104=0 ")));
        gui.Dispose();
      }
    }

    [Fact]
    public void Tms5500UploadsTheStringsOfAHashMatrixNamedInTheAction()
    {
      using (ConferenceUnit unit = new ConferenceUnit())
      using (GuiRunner runner = new GuiRunner())
      {
        // Write creates the file and returns its path; the next line fills it with one key=text
        // line.
        string strings = runner.Write("strings.txt", "");
        File.WriteAllText(strings, "7=Hello\n");
        // Registers the hashmatrix plug-in from FlexPlugInTools.dll, whose path is derived from
        // s_dll, and puts a matrix named strings and an upload button where the log textbox was.
        // The regular expression's angle brackets are escaped because it sits inside an XML
        // attribute.
        FlexGUI gui = runner.Load(Tms("<event name='stringuploadstop'><variable name='uploaded' value='%[id]'/></event>", unit.Port)
          .Replace("</global>", "<plugin type='hashmatrix'><dll>" + s_dll.Replace("FlexPlugInTms", "FlexPlugInTools") + "</dll><class>FlexPlugInHashMatrix</class></plugin></global>")
          .Replace("<textbox name='log'/>", "<plugin type='hashmatrix' name='strings'/>" + Button("upload",
            "<action name='strings.DeSerializeFromTextFile' fileName='" + strings + "' regexp='^(?&lt;key&gt;[0-9]+)=(?&lt;text&gt;.*)' hashTableKey='key'/>" +
            "<action name='unit.UploadStringHashTable' id='2' hashMatrix='strings' hashTableName='text' interval='0'/>")));
        Click(gui, "start");
        Assert.True(Until(() => Var(gui, "link") == "up"));
        Click(gui, "upload");
        // The id in stringuploadstop matches the id='2' given to UploadStringHashTable.
        Assert.True(Until(() => Var(gui, "uploaded") == "2"));
        // Key 7 in language 2.
        Assert.True(Until(() => unit.ReceivedEnding("000702Hello")));
        gui.Dispose();
      }
    }

    [Fact]
    public void Tms2500PcConnectsWithoutARequestAndReportsMicrophonesAndAgendaItems()
    {
      using (ConferenceUnit unit = new ConferenceUnit())
      using (GuiRunner runner = new GuiRunner())
      {
        FlexGUI gui = runner.Load(Xml("tms2500", "FlexPlugInTms2500PC", @"
          <event name='micon'><variable name='on' value='%[Micro] %[Name]'/></event>
          <event name='votingagendaitem'><variable name='item' value='%[ItemNumber] %[ItemName]'/></event>",
          Button("start", "<action name='unit.Start' config='127.0.0.1:" + unit.Port + "'/>")));
        Click(gui, "start");
        Assert.True(Until(() => Var(gui, "link") == "up"));
        unit.Send("M0004Jones");
        Assert.True(Until(() => Var(gui, "on") == "4 Jones"));
        unit.Send("XI12#0#Budget#0#0#0");
        Assert.True(Until(() => Var(gui, "item") == "12 Budget"));
        // Checked once, after two full exchanges, by which time a connect request would have
        // arrived.
        Assert.False(unit.Received("10I9999"));
        gui.Dispose();
      }
    }

    [Fact]
    public void TisDeskToggledFromTheGuiIsReportedWithItsChannelLanguage()
    {
      using (ConferenceUnit unit = new ConferenceUnit())
      using (GuiRunner runner = new GuiRunner())
      {
        // TIS takes ip and portRemote in place of the host:port config used by the other plug-ins.
        FlexGUI gui = runner.Load(Xml("tis", "FlexPlugInTis", @"
          <event name='boothcount'><variable name='booths' value='%[BoothCount]'/></event>
          <event name='micon'><variable name='desk' value='%[BoothNumber]/%[DeskNumber] %[ChannelNumber] %[ChannelLanguage]'/></event>",
          Button("start", "<action name='unit.Start' ip='127.0.0.1' portRemote='" + unit.Port + "'/>") +
          Button("toggle", "<action name='unit.ToggleMicrophone' boothNumber='1' deskNumber='2' channelType='0'/>")));
        Click(gui, "start");
        Assert.True(Until(() => Var(gui, "link") == "up"));
        // Two booths of 3 and 2 desks; channel 1 is English.
        unit.Send("2A0020302");
        unit.Send("2C01ENG");
        // The booth count comes from the first of the two payloads just sent.
        Assert.True(Until(() => Var(gui, "booths") == "2"));
        Click(gui, "toggle");
        // Booth 1, desk 2, command 48: 0x4012, 0x3000.
        Assert.True(Until(() => unit.Received("0c40123000000000000000")));
        Assert.True(unit.Received("0N0"));
        // The unit reports booth 1 desk 2 on channel 1.
        unit.Send("2W01000200100000");
        Assert.True(Until(() => Var(gui, "desk") == "1/2 1 ENG"));
        gui.Dispose();
      }
    }

    [Fact]
    public void CoconMicrophoneOnAndOffFromItsFeed()
    {
      using (ConferenceUnit unit = new ConferenceUnit())
      using (GuiRunner runner = new GuiRunner())
      {
        FlexGUI gui = runner.Load(Xml("cocon", "FlexPlugInCocon", @"
          <event name='micon'><variable name='on' value='%[Micro] %[Name]'/></event>
          <event name='micoff'><variable name='off' value='%[Micro] %[Name]'/></event>",
          Button("start", "<action name='unit.Start' config='127.0.0.1:" + unit.Port + "'/>")));
        Click(gui, "start");
        // This form has no link variable, so the test waits for the unit's own "connected" line.
        Assert.True(Until(() => unit.Logged("connected")));
        unit.Send("P0007Smith");
        Assert.True(Until(() => Var(gui, "on") == "7 Smith"));
        unit.Send("m0007");
        Assert.True(Until(() => Var(gui, "off") == "7 Smith"));
        // Closing the program closes the connection, whose thread would keep the program alive.
        gui.Dispose();
        // The unit writes "disconnected" once its receive loop sees the connection end.
        Assert.True(Until(() => unit.Logged("disconnected")));
      }
    }
  }
}
