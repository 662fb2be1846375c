/*
 * Loads the tools plug-ins into a GUI built from an XML description, drives them through actions
 * and property sets, and checks the files, control values, pixels and messages that result. Xml
 * wraps a form body in a description that registers every plug-in type from the test's bin folder.
 * Call turns "name=value" strings into an argument list for an action, and WaitFor pumps the GUI
 * until a condition holds. Tests that need a visible form go through runner.Run, while the rest
 * use runner.Load and dispose the GUI themselves. Every file a test uses lives in runner.Dir.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using FlexInterop;
using Xunit;

namespace FlexGUI.Tests
{
  /// <summary>
  /// The tools plug-ins (013) as FlexGUI loads them from FlexPlugInTools.dll in bin/.
  /// </summary>
  public class ToolsTests
  {
    /// <summary>
    /// The plug-in DLL beside the test assembly, named in every plug-in registration that Xml
    /// writes.
    /// </summary>
    static readonly string Dll = Path.Combine(Path.GetDirectoryName(typeof(ToolsTests).Assembly.Location), "FlexPlugInTools.dll");

    /// <summary>
    /// E.g. Xml("&lt;textbox name='t'/&gt;") yields a document whose main form is 400x300 and holds
    /// the textbox. The global text, such as variable declarations, is placed after the plug-in
    /// registrations.
    /// </summary>
    static string Xml(string body, string global = "")
    {
      string types = "";
      foreach (string type in new[] { "FlexPlugInFileIO", "FlexPlugInHashMatrix", "FlexPlugInDataViewer", "FlexPlugInScreenCapture", "FlexPlugInTimerSequence", "FlexPlugInXml", "FlexPlugInWebbrowser" })
      {
        types += "<plugin type='" + type + "'><dll>" + Dll + "</dll><class>" + type + "</class></plugin>";
      }
      return "<flexgui mainform='main'><global>" + types + global + "</global><gui><form name='main' width='400' height='300'>" + body + "</form></gui></flexgui>";
    }

    /// <summary>Runs the action "plugin.Method" with name=value arguments.</summary>
    static string Call(FlexGUI gui, string action, params string[] args)
    {
      // Splits each argument at its first '=', so a value may itself contain '='. An argument with
      // no '=' makes IndexOf return -1, and Substring then throws.
      FlexArgList list = new FlexArgList();
      foreach (string arg in args)
      {
        int eq = arg.IndexOf('=');
        list.Add(arg.Substring(0, eq), arg.Substring(eq + 1));
      }
      return gui.Execute(action, list);
    }

    /// <summary>
    /// Unlike TccpPeer.WaitFor, this pumps GUI messages while waiting, so queued GUI work keeps
    /// running, and it asserts the result instead of returning it.
    /// </summary>
    static void WaitFor(Func<bool> condition, int ms = 5000)
    {
      Stopwatch watch = Stopwatch.StartNew();
      while (!condition() && watch.ElapsedMilliseconds < ms) GuiRunner.Pump();
      Assert.True(condition());
    }

    /// <summary>
    /// The reader streams into the writer. Each time the reader finishes, its DoneFileReading event
    /// stops the writer and increments the "done" variable, which the tests poll to know that a
    /// transfer is complete.
    /// </summary>
    const string Streaming = @"
      <plugin type='FlexPlugInFileIO' name='reader'>
        <event name='DoneFileReading'><action name='writer.WriteFileStop'/><variable name='done' value='#[%[done]+1]'/></event>
      </plugin>
      <plugin type='FlexPlugInFileIO' name='writer'/>";

    [Fact]
    public void FileIOStreamsAFileIntoAnotherByLinesAndByBlocksAndDumpsAFolder()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        FlexGUI gui = runner.Load(Xml(Streaming, "<variable name='done' value='0'/>"));
        string text = "first\nsecond line\nthird\n";
        File.WriteAllText(Path.Combine(runner.Dir, "in.txt"), text);
        // 700 bytes with values i*7 wrapped to a byte; the 256-byte buffer used below takes three
        // reads of 256, 256 and 188 bytes.
        byte[] bytes = Enumerable.Range(0, 700).Select(i => (byte)(i * 7)).ToArray();
        File.WriteAllBytes(Path.Combine(runner.Dir, "in.bin"), bytes);

        // Registers the writer as the reader's data sink, so every line read is passed on to it.
        Call(gui, "reader.DataSinkRegister", "client=writer");
        gui.SetProperty("reader", new FlexArgList(null, "SetPathToReadFrom", Path.Combine(runner.Dir, "in.txt")), true);
        gui.SetProperty("writer", new FlexArgList(null, "SetPathToWriteTo", Path.Combine(runner.Dir, "out.txt")), true);
        Call(gui, "writer.WriteFileLinesStart");
        Call(gui, "reader.ReadFileLinesStart", "timeout=1");
        WaitFor(() => gui.GetReferenceValue(null, "done") == "1");
        Assert.Equal(text, File.ReadAllText(Path.Combine(runner.Dir, "out.txt")));

        gui.SetProperty("reader", new FlexArgList(null, "SetPathToReadFrom", Path.Combine(runner.Dir, "in.bin")), true);
        gui.SetProperty("writer", new FlexArgList(null, "SetPathToWriteTo", Path.Combine(runner.Dir, "out.bin")), true);
        // Switches the sink format to byte[] for the binary transfer.
        Call(gui, "reader.DataSinkSetFormat", "client=writer", "format=byte[]");
        Call(gui, "writer.WriteFileBinaryStart");
        Call(gui, "reader.ReadFileBinaryStart", "timeout=1", "buffersize=256");
        // done reaches 2 because the counter is never reset between transfers.
        WaitFor(() => gui.GetReferenceValue(null, "done") == "2");
        Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(runner.Dir, "out.bin")));

        Directory.CreateDirectory(Path.Combine(runner.Dir, "sub"));
        File.WriteAllText(Path.Combine(runner.Dir, "sub", "a.txt"), "a");
        // Dumps runner.Dir recursively, keeping only .txt files, so in.bin and out.bin are left
        // out and sub/a.txt appears under its directory element.
        Call(gui, "reader.DirectoryDump", "rootPath=" + runner.Dir, "outputFile=" + Path.Combine(runner.Dir, "dump.xml"), "xsltFileName=dump.xsl", "extFilter=txt");
        XmlDocument dump = new XmlDocument();
        dump.Load(Path.Combine(runner.Dir, "dump.xml"));
        // At this point in.txt and out.txt are the only .txt files at the root. Sorting makes the
        // check independent of listing order.
        Assert.Equal(new[] { "in.txt", "out.txt" }, dump.SelectNodes("/root/file/@name").Cast<XmlNode>().Select(n => n.Value).OrderBy(n => n));
        Assert.Equal("a.txt", dump.SelectSingleNode("/root/directory[@name='sub']/file/@name").Value);
        Assert.Empty(runner.Messages);
        gui.Dispose();
      }
    }

    [Fact]
    public void HashMatrixLooksUpCellsAndKeepsBoundControlsInStep()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        FlexGUI gui = runner.Load(Xml(@"<plugin type='FlexPlugInHashMatrix' name='table'/>
          <textbox name='txt'/><textbox name='other'/><combobox name='cbo'/>"));
        string file = Path.Combine(runner.Dir, "table.txt");
        // The named groups become the tables and the id group supplies their keys, so GetData with
        // table age and key 2 returns 40.
        string[] load = { "fileName=" + file, @"regexp=(?<id>\d+)\t(?<name>\w+)\t(?<age>\d+)", "hashTableKey=id" };
        File.WriteAllText(file, "1\tanna\t30\n2\tbob\t40\n3\tcarla\t35\n");
        Assert.Equal("true", Call(gui, "table.DeSerializeFromTextFile", load));
        Assert.Equal("40", Call(gui, "table.GetData", "hashTableName=age", "hashTableKey=2"));

        // Two controls are bound to different keys of the name table, and reloading the file must
        // refresh both of them.
        Call(gui, "table.BindControl", "control=txt", "hashTableName=name", "hashTableKey=2");
        Call(gui, "table.BindControl", "control=other", "hashTableName=name", "hashTableKey=3");
        Assert.Equal("bob", gui.GetReferenceValue(null, "txt.text"));
        // Row 2 becomes bert, aged 41.
        File.WriteAllText(file, "1\tanna\t30\n2\tbert\t41\n3\tcarla\t35\n");
        Call(gui, "table.DeSerializeFromTextFile", load);
        Assert.Equal("bert", gui.GetReferenceValue(null, "txt.text"));
        Assert.Equal("carla", gui.GetReferenceValue(null, "other.text"));

        // Binding works both ways, so a change to the control is written back into the table.
        gui.SetProperty("txt", new FlexArgList(null, "text", "bea"), true);
        Assert.Equal("bea", Call(gui, "table.GetData", "hashTableName=name", "hashTableKey=2"));
        // After unbinding, edits to the control no longer reach the table.
        Call(gui, "table.UnBindControl", "control=txt");
        gui.SetProperty("txt", new FlexArgList(null, "text", "unbound"), true);
        Assert.Equal("bea", Call(gui, "table.GetData", "hashTableName=name", "hashTableKey=2"));

        Call(gui, "table.PopulateControl", "control=cbo", "hashTableName=name");
        // PopulateControl fills the combobox with every name. The items are sorted because their
        // order is not checked.
        Assert.Equal(new[] { "anna", "bea", "carla" }, ((ComboBox)gui.FindFlexControl("cbo").Control).Items.Cast<string>().OrderBy(s => s));
        Call(gui, "table.SerializeToTextFile", "fileName=" + file);
        // Writes the tables back in the same tab-separated layout, including the bea edit and the
        // age 41 from the reload.
        Assert.Equal(new[] { "1\tanna\t30", "2\tbea\t41", "3\tcarla\t35" }, File.ReadAllLines(file).OrderBy(s => s));

        // A missing file returns "false" and reports a message instead of throwing.
        Assert.Equal("false", Call(gui, "table.DeSerializeFromTextFile", "fileName=" + file + ".missing", "regexp=x", "hashTableKey=id"));
        Assert.Contains(runner.Messages, m => m.Contains("Can't read file"));
        gui.Dispose();
      }
    }

    [Fact]
    public void ScreenCaptureWritesTheColourOfAFormAndRejectsAnUnknownFormat()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        // Set inside the run callback and asserted after the run has finished.
        Color seen = Color.Empty;
        string file = Path.Combine(runner.Dir, "shot.png");
        Assert.True(runner.Run(Xml("<plugin type='FlexPlugInScreenCapture' name='screen'/><panel name='pnl' x='20' y='20' width='60' height='40' backcolor='FF2040C0'/>"), (gui, main) =>
        {
          // Pumps first so the panel is painted before the screen is captured.
          GuiRunner.Pump();
          Point at = gui.FindFlexControl("pnl").Control.PointToScreen(Point.Empty);
          Call(gui, "screen.Capture2File", "x=" + at.X, "y=" + at.Y, "width=60", "height=40", "file=" + file, "format=png");
          // Pixel (30,20) is the middle of the 60x40 capture, inside the panel.
          using (Bitmap bitmap = new Bitmap(file)) seen = bitmap.GetPixel(30, 20);
          // An unknown format must write no file and report "Invalid file format.".
          Call(gui, "screen.Capture2File", "x=0", "y=0", "width=10", "height=10", "file=" + file + ".x", "format=xyz");
        }));
        // The backcolor FF2040C0 is opaque red 0x20, green 0x40, blue 0xC0.
        Assert.Equal(Color.FromArgb(0x20, 0x40, 0xC0).ToArgb(), seen.ToArgb());
        Assert.False(File.Exists(file + ".x"));
        Assert.Contains(runner.Messages, m => m.Contains("Invalid file format."));
      }
    }

    [Fact]
    public void TimerSequenceRunsStepsInOrderAtTheirIntervals()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        string seq = null;
        long first = 0, elapsed = 0;
        Assert.True(runner.Run(Xml(@"<plugin type='FlexPlugInTimerSequence' name='steps'>
            <event name='start'><variable name='seq' value='start'/></event>
            <event name='item'><variable name='seq' value='%[seq] %[steps.Item]'/></event>
            <event name='stop'><variable name='seq' value='%[seq] stop'/></event>
          </plugin>", "<variable name='seq' value=''/>"), (gui, main) =>
        {
          Stopwatch watch = Stopwatch.StartNew();
          // Repeat 0 runs a once and repeat 1 runs b twice, each after its own 600 or 100 ms
          // interval. repeatAll=1 runs the whole list a second time, giving "a b b" twice.
          Call(gui, "steps.Start", "repeatAll=1", "item=a,b,", "interval=600,100", "repeat=0,1");
          WaitFor(() => gui.GetReferenceValue(null, "seq") != "start");
          // The time to the first item, which must already include a's 600 ms interval.
          first = watch.ElapsedMilliseconds;
          WaitFor(() => gui.GetReferenceValue(null, "seq").EndsWith("stop"));
          elapsed = watch.ElapsedMilliseconds;
          seq = gui.GetReferenceValue(null, "seq");
        }));
        Assert.Equal("start a b b a b b stop", seq);
        // the first item after its own interval, as every later one
        Assert.True(first >= 0.9 * 600, "first " + first);
        // The six item intervals sum to 1600 ms; with 10% slack for timer jitter the bound is 1440
        // ms.
        Assert.True(elapsed >= 0.9 * (600 + 100 + 100 + 600 + 100 + 100), "elapsed " + elapsed);
      }
    }

    [Fact]
    public void XmlTransformsWithAWildcardAndWithAStylesheetInTheCurrentFolder()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        FlexGUI gui = runner.Load(Xml("<plugin type='FlexPlugInXml' name='converter'/>"));
        // {0} is filled in per file, so each output shows which stylesheet produced it.
        string xsl = "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:output method='html'/>"
          + "<xsl:template match='/people'><html><body><xsl:for-each select='person'><p>{0}<xsl:value-of select='@name'/></p></xsl:for-each></body></html></xsl:template></xsl:stylesheet>";
        Directory.CreateDirectory(Path.Combine(runner.Dir, "xsl"));
        File.WriteAllText(Path.Combine(runner.Dir, "data.xml"), "<people><person name='anna'/><person name='bob'/></people>");
        File.WriteAllText(Path.Combine(runner.Dir, "xsl", "page.xsl"), string.Format(xsl, "in folder "));
        // A .txt file next to page.xsl must not match the wildcard p*.xsl.
        File.WriteAllText(Path.Combine(runner.Dir, "xsl", "page.txt"), "not a stylesheet");
        File.WriteAllText(Path.Combine(runner.Dir, "here.xsl"), string.Format(xsl, "here "));
        string cwd = Environment.CurrentDirectory;
        // The relative Xml, Xsl and Html paths resolve against the current folder, so it is
        // switched to runner.Dir and restored in finally.
        Environment.CurrentDirectory = runner.Dir;
        try
        {
          // xsl/p*.xsl matches only page.xsl.
          Call(gui, "converter.ConvertXmlToHtml", "Xml=data.xml", "Xsl=xsl/p*.xsl", "Html=out.html");
          Call(gui, "converter.ConvertXmlToHtml", "Xml=data.xml", "Xsl=here.xsl", "Html=here.html");
        }
        finally { Environment.CurrentDirectory = cwd; }
        Assert.Contains("<p>in folder bob</p>", File.ReadAllText(Path.Combine(runner.Dir, "out.html")));
        Assert.Contains("<p>here bob</p>", File.ReadAllText(Path.Combine(runner.Dir, "here.html")));
        Assert.Empty(runner.Messages);
        gui.Dispose();
      }
    }

    [Fact]
    public void DataViewerLogsTheTrafficBetweenPlugIns()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        // The viewer is a second sink of the reader and passes what it sees on to the "log" FileIO
        // plug-in, whose file is read back as XML.
        FlexGUI gui = runner.Load(Xml(Streaming + @"<panel name='pnl' width='400' height='300'><plugin type='FlexPlugInDataViewer' name='sequence'/></panel>
          <plugin type='FlexPlugInFileIO' name='log'/>", "<variable name='done' value='0'/>"));
        string log = Path.Combine(runner.Dir, "log.xml");
        // The third line holds <, & and quotes, and these must come back unchanged from the XML
        // log.
        File.WriteAllText(Path.Combine(runner.Dir, "in.txt"), "hello\nworld\na<b & \"c\"\n");
        Call(gui, "reader.DataSinkRegister", "client=writer");
        Call(gui, "reader.DataSinkRegister", "client=sequence");
        Call(gui, "sequence.DataSinkRegister", "client=log");
        gui.SetProperty("reader", new FlexArgList(null, "SetPathToReadFrom", Path.Combine(runner.Dir, "in.txt")), true);
        gui.SetProperty("writer", new FlexArgList(null, "SetPathToWriteTo", Path.Combine(runner.Dir, "out.txt")), true);
        gui.SetProperty("log", new FlexArgList(null, "SetPathToWriteTo", log), true);
        Call(gui, "log.WriteFileLinesStart");
        Call(gui, "writer.WriteFileLinesStart");
        Call(gui, "sequence.Start");
        Call(gui, "reader.ReadFileLinesStart", "timeout=1");
        WaitFor(() => gui.GetReferenceValue(null, "done") == "1");
        // The viewer and the log writer are stopped before the log file is parsed.
        Call(gui, "sequence.Stop");
        Call(gui, "log.WriteFileStop");

        XmlDocument doc = new XmlDocument();
        doc.LoadXml(File.ReadAllText(log));
        // Each item records sender, receiver and line. Only the reader-to-writer traffic appears,
        // one item for each of the three lines.
        Assert.Equal(new[] { "reader>writer:hello", "reader>writer:world", "reader>writer:a<b & \"c\"" },
          doc.SelectNodes("/items/item").Cast<XmlElement>().Select(e => e.GetAttribute("from") + ">" + e.GetAttribute("to") + ":" + e.InnerText));
        gui.Dispose();
      }
    }

    [Fact]
    public void DataViewerDrawsTheNextArrowOneRowBelowTheLastAfterARedraw()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        Color box = Color.Empty, next = Color.Empty, below = Color.Empty;
        File.WriteAllText(Path.Combine(runner.Dir, "in.txt"), "hello\nworld\n");
        Assert.True(runner.Run(Xml(Streaming + "<panel name='pnl' width='400' height='300'><plugin type='FlexPlugInDataViewer' name='sequence'/></panel>",
          "<variable name='done' value='0'/>"), (gui, main) =>
        {
          Call(gui, "reader.DataSinkRegister", "client=writer");
          Call(gui, "reader.DataSinkRegister", "client=sequence");
          gui.SetProperty("reader", new FlexArgList(null, "SetPathToReadFrom", Path.Combine(runner.Dir, "in.txt")), true);
          gui.SetProperty("writer", new FlexArgList(null, "SetPathToWriteTo", Path.Combine(runner.Dir, "out.txt")), true);
          Call(gui, "sequence.Start");
          Call(gui, "reader.ReadFileLinesStart", "timeout=1");
          WaitFor(() => gui.GetReferenceValue(null, "done") == "1");
          // Checking both boxes redraws the two arrows; the third is added below them.
          foreach (ListViewItem item in gui.FindFlexControl("pnl").Control.Controls.OfType<ListView>().Single().Items) item.Checked = true;
          GuiRunner.Pump();
          File.WriteAllText(Path.Combine(runner.Dir, "in.txt"), "again\n");
          Call(gui, "reader.ReadFileLinesStart", "timeout=1");
          WaitFor(() => gui.GetReferenceValue(null, "done") == "2");
          // The drawing surface is the first child of the viewer's Panel.
          Control canvas = gui.FindFlexControl("pnl").Control.Controls.OfType<Panel>().Single().Controls[0];
          using (Bitmap shot = new Bitmap(200, 300))
          {
            // Copies the canvas from the screen, so the form must be visible, which is why this
            // test goes through runner.Run.
            using (Graphics g = Graphics.FromImage(shot)) g.CopyFromScreen(canvas.PointToScreen(Point.Empty), Point.Empty, shot.Size);
            // Rows are 20 pixels apart, the first at y 90, so the third arrow is at y 130, in the
            // colour of its sender's box.
            box = shot.GetPixel(5, 15);
            next = shot.GetPixel(100, 130);
            // Five rows below the third arrow, where nothing has been drawn.
            below = shot.GetPixel(100, 230);
          }
        }));
        Assert.Equal(box.ToArgb(), next.ToArgb());
        Assert.NotEqual(box.ToArgb(), below.ToArgb());
      }
    }

    [Fact]
    public void WebBrowserQueuesPageCallsUntilThePageHasLoadedAndReportsErrors()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        FlexGUI gui = runner.Load(Xml("<panel name='pnl' width='300' height='200'><plugin type='FlexPlugInWebbrowser' name='web'/></panel>"));
        // With no page loaded yet, the call reports an error naming SetProperty and the element
        // id.
        Call(gui, "web.SetProperty", "id=title", "property=className", "value=big");
        GuiRunner.Pump();
        Assert.Contains(runner.Messages, m => m.Contains("at SetProperty (title)"));
        runner.Messages.Clear();
        // SetProperty and InvokeScript are issued right after Navigate, before the page has
        // finished loading, and must report no errors.
        Call(gui, "web.Navigate", "url=about:blank");
        Call(gui, "web.SetProperty", "id=title", "property=className", "value=big");
        Call(gui, "web.InvokeScript", "script=showElement", "parameter=title");
        GuiRunner.Pump();
        Assert.Empty(runner.Messages);
        // GetProperty for the same element reports an error whose message names GetProperty.
        Call(gui, "web.GetProperty", "id=title", "property=className");
        GuiRunner.Pump();
        Assert.Contains(runner.Messages, m => m.Contains("at GetProperty"));
        gui.Dispose();
      }
    }
  }
}
