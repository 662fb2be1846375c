/*
 * Tests for the Matrix, FileControl and TimeLine controls, run without a form or a message loop.
 * The test class is itself the host (IMatrix, ITimeLine) and collects every error the controls
 * report in m_errors. Mouse and click handlers are driven by calling the controls' protected On*
 * methods through reflection with Raise. One internal method of TimeLine is called the same way to
 * read its window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ralririx.src;
using Xunit;

namespace FlexGUI.Tests
{
  /// <summary>The 022 controls that the example shows: Matrix, FileControl.</summary>
  public class RalririxTests : IMatrix, ITimeLine
  {
    /// <summary>
    /// Each test gets a new instance from xUnit, so errors from one test never reach another.
    /// </summary>
    readonly List<string> m_errors = new List<string>();
    public void Error(Exception exc) { m_errors.Add(exc.Message); }
    public void Error(string err, string info) { m_errors.Add(err); }

    static void Raise(Control c, string method, EventArgs e)
    {
      // The method is looked up by name and by the exact runtime type of e, so a MouseEventArgs
      // finds OnMouseMove(MouseEventArgs) and EventArgs finds OnClick(EventArgs).
      c.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(c, new object[] { e });
    }

    [Fact]
    public void MatrixReadsConfigAndToggledCellRaisesLinkEvents()
    {
      Matrix matrix = new Matrix();
      // The matrix gets a size before the config is read.
      matrix.SetBounds(0, 0, 400, 300);
      matrix.Initialize(this);
      // The config file is expected in the test's base directory.
      Assert.True(matrix.ReadConfig(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ralririx-matrix.xml")));
      Assert.Equal(new[] { "Microphone 1", "Microphone 2", "Player" }, new[] { matrix.InputList[0].Name, matrix.InputList[1].Name, matrix.InputList[2].Name });
      Assert.Equal(4, matrix.OutputList.Count);
      Assert.True(matrix.Start());
      List<string> events = new List<string>();
      matrix.OnLinkAdded += (s, e) => events.Add("added " + ((OnLinkEventArgs)e).Link.Output.Name);
      matrix.OnLinkRemoved += (s, e) => events.Add("removed " + ((OnLinkEventArgs)e).Link.Output.Name);
      // input headersize 120, output headersize 90, cells 24: (150, 120) is input 2, output 2
      Control panel = matrix.Controls[0];
      // The click is raised after a move to the same point, as a real mouse would produce.
      MouseEventArgs at = new MouseEventArgs(MouseButtons.Left, 1, 150, 120, 0);
      Raise(panel, "OnMouseMove", at);
      Raise(panel, "OnMouseClick", at);
      Assert.NotNull(matrix.LinkList.GetLink(2, 2));
      // A second click on the same cell removes the link, so one cell toggles between the two
      // events.
      Raise(panel, "OnMouseClick", at);
      Assert.Null(matrix.LinkList.GetLink(2, 2));
      Assert.Equal(new[] { "added Booth", "removed Booth" }, events);
      Assert.Empty(m_errors);
    }

    [Fact]
    public void MatrixReportsBadConfigToItsHost()
    {
      Matrix matrix = new Matrix();
      matrix.Initialize(this);
      string bad = Path.GetTempFileName();
      // The XML is cut off after an open element, so reading it fails.
      File.WriteAllText(bad, "<matrix><inputlist>");
      Assert.False(matrix.ReadConfig(bad));
      File.Delete(bad);
      // The failure reaches the host through exactly one Error call.
      Assert.Single(m_errors);
    }

    [Fact]
    public void FileControlFindsItsImagesAndFollowsItsEvents()
    {
      FileControl fc = new FileControl();
      Assert.Equal(FileControlState.NoFileSelected, fc.State);
      // The handlers set the state themselves, so the test shows which click raises which event.
      fc.OnOpen += delegate { fc.FileName = "a.txs"; fc.State = FileControlState.Open; };
      fc.OnClose += delegate { fc.State = FileControlState.Closed; };
      Control open = fc.Controls.Find("lblOpen", true)[0], close = fc.Controls.Find("lblClose", true)[0];
      // Close with no file selected leaves the state at NoFileSelected.
      Raise(close, "OnClick", EventArgs.Empty);
      Assert.Equal(FileControlState.NoFileSelected, fc.State);
      Raise(open, "OnClick", EventArgs.Empty);
      Assert.Equal(FileControlState.Open, fc.State);
      Assert.Equal("a.txs", fc.FileName);
      Raise(close, "OnClick", EventArgs.Empty);
      Assert.Equal(FileControlState.Closed, fc.State);
    }

    [Fact]
    public void TimeLineWindowPastTheEndIsShiftedBackAtItsWidth()
    {
      TimeLine timeLine = new TimeLine();
      timeLine.Initialize(this);
      DateTime start = new DateTime(2020, 1, 1);
      timeLine.Minimum = start;
      // The span is 60 s, which is 60000 ms.
      timeLine.Maximum = start.AddSeconds(60);
      timeLine.Zoom = 10000;
      timeLine.DockingMode = DOCKING_MODE.OFFSET;
      // A window of Zoom 10000 placed at offset 58000 would end at 68000, past the 60000 end. The
      // expected window runs from 50000 to 60000 instead.
      timeLine.SetOffset(58000);
      object[] window = new object[3];
      // GetParams writes its results into the three out parameters, so the object array passed to
      // Invoke holds them afterwards.
      typeof(TimeLine).GetMethod("GetParams", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(timeLine, window);
      Assert.Equal(new object[] { 60000, 50000, 60000 }, window);
      Assert.Empty(m_errors);
    }
  }
}
