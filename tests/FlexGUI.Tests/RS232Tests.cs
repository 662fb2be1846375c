/*
 * Tests the rs232 plug-in as FlexGUI loads it. Each test builds a form of named rs232 instances
 * whose datain and dataout events append to variables. It calls their actions through Execute and
 * plays the other end of the line through a PtyPair. The plug-in raises its events on its own
 * threads, so results are read by waiting on those variables while pumping GUI messages. The
 * runner's message list is then checked for the errors each case should, or should not, report.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using FlexInterop;
using FlexPlugIn;
using rs232;
using Xunit;

namespace FlexGUI.Tests
{
  /// <summary>
  /// The rs232 plug-in (011 on 019) as FlexGUI loads it, on socat pseudo-terminal pairs.
  /// </summary>
  public class RS232Tests
  {
    /// <summary>
    /// Callbacks for the RS232 class used on its own, without FlexGUI; both only return true.
    /// </summary>
    class LineErrors : IRS232
    {
      public bool Error(RS232 rs232, string error, string info) { return true; }
      public bool DataIn(RS232 rs232, DataBuffer buffer, string data, string dataHex) { return true; }
    }

    /// <summary>
    /// The plug-in DLL is looked up next to the test assembly.
    /// </summary>
    static readonly string Dll = Path.Combine(Path.GetDirectoryName(typeof(RS232Tests).Assembly.Location), "FlexPlugInRS232.dll");

    // One rs232 plug-in per name; its datain events are appended to the variable in_<name> as
    // (text/hex), its dataout events to out_<name>.
    static string Xml(params string[] names)
    {
      string plugins = "";
      foreach (string name in names)
      {
        // Each event appends "(data/hex)" or "(data)" to its variable's own earlier value, so the
        // variable grows by one parenthesised group per event.
        plugins += "<plugin type='rs232' name='" + name + "'>"
          + "<event name='datain'><variable name='in_" + name + "' value='%[in_" + name + "](%[DataIn]/%[DataInHex])'/></event>"
          + "<event name='dataout'><variable name='out_" + name + "' value='%[out_" + name + "](%[DataOut])'/></event></plugin>";
      }
      return "<flexgui mainform='main'><global><plugin type='rs232'><dll>" + Dll + "</dll><class>FlexPlugInRS232</class></plugin></global>"
        + "<gui><form name='main'>" + plugins + "</form></gui></flexgui>";
    }

    // The plug-ins' threads end with gui.Dispose, also when an assertion fails.
    static void Run(GuiRunner runner, string xml, Action<FlexGUI> test)
    {
      FlexGUI gui = runner.Load(xml);
      try { test(gui); }
      finally { gui.Dispose(); }
    }

    static string Call(FlexGUI gui, string action, params string[] nameValues)
    {
      FlexArgList args = new FlexArgList();
      // Arguments come in name, value pairs: ("port", "x", "baudRate", "9600") adds port=x and
      // baudRate=9600.
      for (int i = 0; i < nameValues.Length; i += 2) args.Add(nameValues[i], nameValues[i + 1]);
      return gui.Execute(action, args);
    }

    static string Start(FlexGUI gui, string name, string port)
    {
      // Opens the port at 9600 baud, 8 data bits, no parity, one stop bit and no handshake; the
      // tests expect "true" back on success.
      return Call(gui, name + ".Start", "port", port, "baudRate", "9600", "parity", "none", "dataBits", "8", "stopBits", "1",
        "handshake", "none", "writeTimeout", "0", "readTimeout", "0", "bufferCount", "0", "bufferSize", "0");
    }

    static void Protocols(FlexGUI gui, string name, string receive, string receiveFormat, string send, string sendFormat)
    {
      Call(gui, name + ".SetProtocol", "receiveProtocol", receive, "receiveFormat", receiveFormat, "transmitProtocol", send, "transmitFormat", sendFormat);
    }

    /// <summary>
    /// Lets events raised on the plug-in's threads run on this (the GUI) thread until the
    /// variable holds text with count '(' or 3 s have passed; returns the variable.
    /// </summary>
    static string Wait(FlexGUI gui, string variable, int count)
    {
      Stopwatch watch = Stopwatch.StartNew();
      string value = gui.GetReferenceValue(null, variable);
      // "(AB)(4142)" splits at '(' into three parts, so it counts as 2 groups; the loop stops once
      // the count is reached or 3000 ms have passed.
      while (value.Split('(').Length - 1 < count && watch.ElapsedMilliseconds < 3000)
      {
        // DoEvents runs the queued event triggers so the variable can change between reads.
        Application.DoEvents();
        System.Threading.Thread.Sleep(10);
        value = gui.GetReferenceValue(null, variable);
      }
      // A final pump applies any event still queued before the last read.
      GuiRunner.Pump();
      return gui.GetReferenceValue(null, variable);
    }

    [Fact]
    public void SendFramesBySendProtocolTextAndHexWithLogging()
    {
      using (GuiRunner runner = new GuiRunner())
      using (PtyPair pty = new PtyPair())
      {
        Run(runner, Xml("a"), gui =>
        {
          string log = Path.Combine(runner.Dir, "rs232.log");
          Assert.Equal("true", Start(gui, "a", pty.PortA));
          Call(gui, "a.EnableLogging", "loggingFile", log, "b_hex", "false", "b_info", "false");
          // Only sending gets the televic framing; receiving stays plain.
          Protocols(gui, "a", "none", "", "televic", "37,13");
          Call(gui, "a.Send", "send", "AB", "b_isHexFormatted", "false");
          // Text "AB" and hex "4142" give the same frame, as the next check also shows.
          Assert.Equal("%AB0083\r", pty.Read(8));
          Call(gui, "a.Send", "send", "4142", "b_isHexFormatted", "true");
          Assert.Equal("%AB0083\r", pty.Read(8));
          // Only the send protocol changes; the next frame ends with the terminator byte.
          Call(gui, "a.SetSendProtocol", "protocol", "terminator", "format", "10");
          Call(gui, "a.Send", "send", "6869", "b_isHexFormatted", "true");
          Assert.Equal("hi\n", pty.Read(3));
          // dataout reports each payload as it was passed to Send, text or hex, not the framed
          // bytes.
          Assert.Equal("(AB)(4142)(6869)", Wait(gui, "out_a", 3));
          Call(gui, "a.DisableLogging");
          // With hex and info logging off, the log holds just the raw frames as sent.
          Assert.Equal("%AB0083\r%AB0083\rhi\n", File.ReadAllText(log));
          Call(gui, "a.Stop");
          Assert.Empty(runner.Messages);
        });
        // On a closed port nothing is sent; a frame that the device answers with NACK goes once
        // more, and the ACK to it ends the send.
        RS232 line = new RS232(new LineErrors());
        // The line is not started yet, so Send returns false.
        Assert.False(line.Send(new byte[] { 0x41 }, 0, 1));
        Assert.True(line.Start(pty.PortA, 9600, "none", 8, "1", "none", 0, 0, 0, 0));
        line.SetProtocol(RS232_PROTOCOL_TYPE.DALVATOR, "37,13,6,21,3000", true);
        string frames = null;
        // Plays the device: it reads a frame, answers NACK, reads the repeat, answers ACK, then
        // listens 500 ms more, where nothing should come.
        System.Threading.Thread device = new System.Threading.Thread(() => { frames = pty.Read(8); pty.Write("\x15"); frames += pty.Read(8); pty.Write("\x06"); frames += pty.Read(1, 500); });
        device.Start();
        // Send returns true once the ACK arrives; Join then waits out the device's last read.
        Assert.True(line.Send("AB", false));
        device.Join();
        line.Stop();
        Assert.Equal("%AB0083\r%AB0083\r", frames);
      }
    }

    [Fact]
    public void FramesArrivingInPiecesAfterARestartGiveOneDatainEach()
    {
      using (GuiRunner runner = new GuiRunner())
      using (PtyPair pty = new PtyPair())
      {
        Run(runner, Xml("a"), gui =>
        {
          Protocols(gui, "a", "televic", "37,13", "none", "");
          Start(gui, "a", pty.PortA);
          Call(gui, "a.Stop");
          // A second Start on the same port after Stop must succeed again.
          Assert.Equal("true", Start(gui, "a", pty.PortA));
          // The two frames arrive over three writes 100 ms apart; the middle write holds the end
          // of one frame and the start of the next.
          pty.Write("%AB00");
          System.Threading.Thread.Sleep(100);
          pty.Write("83\r%C");
          System.Threading.Thread.Sleep(100);
          pty.Write("D0087\r");
          // Waiting for three groups when two are expected lets the full 3 s pass, so a spare
          // datain from a piece would show.
          Assert.Equal("(AB/4142)(CD/4344)", Wait(gui, "in_a", 3));
          Assert.Empty(runner.Messages);
        });
      }
    }

    [Fact]
    public void BadChecksumIsReportedAndTheRawFrameHandedOn()
    {
      using (GuiRunner runner = new GuiRunner())
      using (PtyPair pty = new PtyPair())
      {
        Run(runner, Xml("a"), gui =>
        {
          Protocols(gui, "a", "televic", "37,13", "none", "");
          Start(gui, "a", pty.PortA);
          pty.Write("%AB0084\r");
          // On a bad checksum, datain carries the whole raw frame, delimiters included, together
          // with its hex.
          Assert.Equal("(%AB0084\r/254142303038340D)", Wait(gui, "in_a", 1));
          Assert.Contains(runner.Messages, m => m.Contains("Error while decoding formatted data"));
        });
      }
    }

    [Fact]
    public void TerminatorProtocolSplitsAtItsByte()
    {
      using (GuiRunner runner = new GuiRunner())
      using (PtyPair pty = new PtyPair())
      {
        Run(runner, Xml("a"), gui =>
        {
          Call(gui, "a.SetReceiveProtocol", "protocol", "terminator", "format", "10");
          Start(gui, "a", pty.PortA);
          // "hello\nwor" then "ld\n" must give two datain events, with the held "wor" joined to
          // "ld".
          pty.Write("hello\nwor");
          System.Threading.Thread.Sleep(100);
          pty.Write("ld\n");
          Assert.Equal("(hello/68656C6C6F)(world/776F726C64)", Wait(gui, "in_a", 2));
          // The terminator protocol refuses an empty format with an error message.
          Call(gui, "a.SetReceiveProtocol", "protocol", "terminator", "format", "");
          Assert.Contains(runner.Messages, m => m.Contains("Invalid 'format' specified."));
        });
      }
    }

    [Fact]
    public void AckAndEchoHandshakesBetweenTwoPlugIns()
    {
      using (GuiRunner runner = new GuiRunner())
      using (PtyPair pty = new PtyPair())
      {
        Run(runner, Xml("a", "b"), gui =>
        {
          // a and b are the two ends of one pseudo-terminal pair, so what a sends reaches b
          // directly.
          Start(gui, "a", pty.PortA);
          Start(gui, "b", pty.PortB);
          Call(gui, "a.SetSendProtocol", "protocol", "televic", "format", "");
          Call(gui, "b.SetReceiveProtocol", "protocol", "televic", "format", "");
          Call(gui, "a.Send", "send", "AB", "b_isHexFormatted", "false");
          Assert.Equal("(AB/4142)", Wait(gui, "in_b", 1));
          Call(gui, "a.SetSendProtocol", "protocol", "echo", "format", "500");
          Call(gui, "b.SetReceiveProtocol", "protocol", "echo", "format", "");
          Call(gui, "a.Send", "send", "xy", "b_isHexFormatted", "false");
          // out_a now holds both sends: "AB" under televic and "xy" under echo.
          Assert.Equal("(AB)(xy)", Wait(gui, "out_a", 2));
          // the echo device hands on each byte it echoed; the echo itself is taken by the sender
          Assert.Equal("(AB/4142)(x/78)(y/79)", Wait(gui, "in_b", 3));
          Assert.Equal("", gui.GetReferenceValue(null, "in_a"));
          Assert.Empty(runner.Messages);
        });
      }
    }

    [Fact]
    public void ReceivedDataHandedOnToAnotherPlugInAsBytesAndText()
    {
      using (GuiRunner runner = new GuiRunner())
      using (PtyPair line1 = new PtyPair())
      using (PtyPair line2 = new PtyPair())
      {
        Run(runner, Xml("a", "b"), gui =>
        {
          // The plug-in objects themselves are needed to link a to b as a data sink, which is done
          // in code here.
          FlexPlugInRS232 a = (FlexPlugInRS232)gui.PlugInControlList.Find("a").FlexPlugInHandler.FlexPlugIn;
          FlexPlugInRS232 b = (FlexPlugInRS232)gui.PlugInControlList.Find("b").FlexPlugInHandler.FlexPlugIn;
          Call(gui, "a.SetReceiveProtocol", "protocol", "televic", "format", "37,13");
          Start(gui, "a", line1.PortA);
          Start(gui, "b", line2.PortA);
          a.DataSinkRegister(b);
          // In byte-array format, b is handed the received frame unchanged and writes it out on
          // its own port.
          a.DataSinkSetFormat(b, FlexPlugInBase.DATA_FORMAT_BYTE_ARRAY);
          line1.Write("%AB0083\r");
          Assert.Equal("%AB0083\r", line2.Read(8));
          // In communication-string format, b gets only the decoded payload, so "CD" goes out
          // without framing.
          a.DataSinkSetFormat(b, FlexPlugInBase.DATA_FORMAT_COMMUNICATION_STRING);
          line1.Write("%CD0087\r");
          Assert.Equal("CD", line2.Read(2));
          Assert.Empty(runner.Messages);
        });
      }
    }
  }
}
