/*
 * Runs the MySQL plug-in inside FlexGUI against the class fixture's MariaDB server, which all
 * tests of the class share. Each test starts from a fresh person table and connects by clicking
 * "btn", whose db.Start gets the fixture's host, user, database and port. The tests then drive the
 * plug-in with db actions through Run. The plug-in answers through events, which the XML turns
 * into variables such as states, records, current, f_*, tables and fields. The tests compare those
 * variables and, through the fixture's command-line client, the table itself.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using FlexInterop;
using Xunit;

namespace FlexGUI.Tests
{
  /// <summary>
  /// The MySQL plug-in (010) as FlexGUI loads it, against a private MariaDB server.
  /// </summary>
  public class MySqlTests : IClassFixture<MariaDbServer>
  {
    /// <summary>
    /// xunit builds this server once for the class and disposes it after the last test.
    /// </summary>
    readonly MariaDbServer m_server;

    public MySqlTests(MariaDbServer server)
    {
      m_server = server;
      // xunit makes a new instance for each test, so each one starts with exactly ids 1 to 3.
      // Recreating the table also restarts AUTO_INCREMENT, so the next insert gets id 4.
      m_server.Sql("DROP TABLE IF EXISTS person; CREATE TABLE person (id INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(40), city VARCHAR(100), note VARCHAR(10));" +
        "INSERT INTO person (name, city, note) VALUES ('Anna', 'Amsterdam-Zuidoost', 'x'), ('Jürgen Müller', 'Köln', 'ab'), ('Bo', 'Lisboa e Vale do Tejo', 'cde');");
    }

    /// <summary>
    /// The caller replaces the text %[port] before loading. fieldRequest looks up
    /// v_&lt;fieldname&gt;, so a request for city sends %[v_city]. recordElementRetrieved stores
    /// each column of the current record in f_&lt;column&gt;. states, tables and fields each grow
    /// by one space-led word per event.
    /// </summary>
    static string Xml(string password) => @"<flexgui mainform='main'>
  <global>
    <plugin type='mysql'><dll>" + Path.Combine(Path.GetDirectoryName(typeof(MySqlTests).Assembly.Location), "FlexPlugInMySQL.dll") + @"</dll><class>FlexPlugInMySQL</class></plugin>
    <variable name='v_id' value=''/><variable name='v_name' value=''/><variable name='v_city' value=''/><variable name='v_note' value=''/>
  </global>
  <gui><form name='main'>
    <plugin type='mysql' name='db'>
      <event name='state'><variable name='states' value='%[states] %[state]'/></event>
      <event name='queryExecuted'><variable name='records' value='%[numberOfRecords]'/></event>
      <event name='recordElementRetrieved'><variable name='f_%[objectname]' value='%[text]'/></event>
      <event name='recordCounterUpdated'><variable name='current' value='%[numberOfRecord]'/></event>
      <event name='tableRetrieved'><variable name='tables' value='%[tables] %[tablename]'/></event>
      <event name='fieldFound'><variable name='fields' value='%[fields] %[fieldname]'/></event>
      <event name='fieldRequest'><action name='db.setFieldValue' fieldname='%[fieldname]' value='%[v_%[fieldname]]'/></event>
    </plugin>
    <button name='btn'><event name='click'>
      <action name='db.Start' location='" + MariaDbServer.Host + "' username='" + MariaDbServer.User + "' password='" + password +
      "' databaseName='" + MariaDbServer.Database + @"' port='%[port]'/>
    </event></button>
  </form></gui></flexgui>";

    /// <summary>
    /// Loads the XML without showing a form, then connects and waits for the outcome.
    /// </summary>
    FlexGUI Connect(GuiRunner runner, string password)
    {
      FlexGUI gui = runner.Load(Xml(password).Replace("%[port]", m_server.Port.ToString()));
      Start(gui);
      return gui;
    }

    static void Start(FlexGUI gui)
    {
      gui.FindFlexControl("btn").HandleEvent(null, "click", null, "", true);
      // The space keeps " CONNECTED" from matching inside DISCONNECTED. Either state ends the
      // wait, so a failed connect returns too.
      WaitFor(() => gui.GetReferenceValue(null, "states").Contains(" CONNECTED") || gui.GetReferenceValue(null, "states").Contains("DISCONNECTED"));
    }

    static void WaitFor(Func<bool> condition)
    {
      // At most 200 rounds of Pump, each about 50 ms of sleeps, so about 10 s in all. It returns
      // quietly when time runs out, and the next assertion reports the failure.
      for (int i = 0; i < 200 && !condition(); i++) GuiRunner.Pump();
    }

    static string Run(FlexGUI gui, string action, params string[] args)
    {
      FlexArgList list = new FlexArgList();
      // args are name/value pairs, so ("query", "select 1") becomes one argument query=select 1.
      // An odd count throws IndexOutOfRangeException.
      for (int i = 0; i < args.Length; i += 2) list.Add(args[i], args[i + 1]);
      return gui.Execute("db." + action, list);
    }

    [Fact]
    public void ConnectQueryBrowseListAndStop()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        FlexGUI gui = Connect(runner, MariaDbServer.Password);
        // OPENED comes from the caller's thread, the others from the connect thread, in their order
        WaitFor(() => gui.GetReferenceValue(null, "states").Contains(" OPENED"));
        string states = gui.GetReferenceValue(null, "states");
        // Sorting compares the set of states whatever the interleaving of the two threads. Only
        // CONNECTING before CONNECTED has a fixed order, checked next.
        Assert.Equal(new[] { "CONNECTED", "CONNECTING", "OPENED" }, states.Trim().Split(' ').OrderBy(s => s));
        Assert.True(states.IndexOf(" CONNECTING") < states.IndexOf(" CONNECTED"), states);
        Run(gui, "executeQuery", "query", "select * from person");
        Assert.Equal("3", gui.GetReferenceValue(null, "records"));
        Run(gui, "getLastRecord");
        Assert.Equal("3", gui.GetReferenceValue(null, "current"));
        Assert.Equal("Bo|Lisboa e Vale do Tejo|cde", gui.GetReferenceValue(null, "f_name") + "|" + gui.GetReferenceValue(null, "f_city") + "|" + gui.GetReferenceValue(null, "f_note"));
        Run(gui, "getPreviousRecord");
        Assert.Equal("2", gui.GetReferenceValue(null, "current"));
        Assert.Equal("Jürgen Müller|Köln|ab", gui.GetReferenceValue(null, "f_name") + "|" + gui.GetReferenceValue(null, "f_city") + "|" + gui.GetReferenceValue(null, "f_note"));
        Run(gui, "getFirstRecord");
        // At the first record getPreviousRecord stays put: current remains 1 and Anna's fields
        // stay loaded.
        Run(gui, "getPreviousRecord");
        Assert.Equal("Anna|1", gui.GetReferenceValue(null, "f_name") + "|" + gui.GetReferenceValue(null, "current"));

        Run(gui, "executeQuery", "query", "select * from person where city='Köln'");
        Assert.Equal("1", gui.GetReferenceValue(null, "records"));
        Run(gui, "getAllFields", "purpose", "list");
        // fieldFound fires once per column, in table order, each appending a space-led name.
        Assert.Equal(" id name city note", gui.GetReferenceValue(null, "fields"));
        Run(gui, "getTables");
        Assert.Equal(" person", gui.GetReferenceValue(null, "tables"));

        Run(gui, "Stop");
        Assert.Empty(runner.Messages);

        // Stopped, a query finds no connection; started again, a query at once runs on the new one.
        Assert.Equal("false", Run(gui, "executeQuery", "query", "select * from person"));
        gui.FindFlexControl("btn").HandleEvent(null, "click", null, "", true);
        Run(gui, "executeQuery", "query", "select * from person");
        Assert.Equal("3", gui.GetReferenceValue(null, "records"));
        gui.Dispose();
      }
    }

    [Fact]
    public void GridAndGeneratedXmlShowTheResult()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        string file = Path.Combine(runner.Dir, "record.xml");
        System.Drawing.Rectangle bounds = default(System.Drawing.Rectangle);
        System.Drawing.Color back = default(System.Drawing.Color);
        object city = null;
        int rows = 0;
        // The grid needs a shown main form, so this test runs the whole program and works inside
        // the script.
        Assert.True(runner.Run(Xml(MariaDbServer.Password).Replace("%[port]", m_server.Port.ToString()), (gui, main) =>
        {
          Start(gui);
          Run(gui, "executeQuery", "query", "select * from person");
          // backcolor is hex RRGGBB: 102030 gives red 0x10, green 0x20 and blue 0x30, as asserted
          // below.
          Run(gui, "setDataGridProperties", "width", "300", "height", "120", "X", "5", "Y", "6", "backcolor", "102030", "autosizecolumns", "true");
          Run(gui, "drawDataGrid");
          GuiRunner.Pump();
          DataGridView view = (DataGridView)main.Controls["view"];
          bounds = view.Bounds;
          back = view.BackgroundColor;
          // Read inside the script because the form is closed once Run returns.
          rows = view.Rows.Count;
          // No second drawDataGrid: the view drawn before now shows the new result, so its row 0
          // holds Jürgen Müller.
          Run(gui, "executeQuery", "query", "select * from person where name='Jürgen Müller'");
          GuiRunner.Pump();
          city = view.Rows[0].Cells["city"].Value;
          Run(gui, "generateXml", "filename", file, "rowNumber", "0");
        }));
        Assert.Equal(new System.Drawing.Rectangle(5, 6, 300, 120), bounds);
        Assert.Equal(System.Drawing.Color.FromArgb(0x10, 0x20, 0x30), back);
        // Three records give four rows, one more than the query returned.
        Assert.Equal(4, rows);
        Assert.Equal("Köln", city);
        System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
        xml.Load(file);
        // cell[3] is the third column, city, whose label is the column name with a colon.
        Assert.Equal("city:", xml.SelectSingleNode("flexgui/gui/cell[3]/label/@text").Value);
        Assert.Equal("Jürgen Müller", xml.SelectSingleNode("flexgui/gui/cell/cell/textbox[@name='name']/@text").Value);
      }
    }

    [Fact]
    public void InsertUpdateDeleteAnswerFieldRequestsAndShowInANewQuery()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        FlexGUI gui = Connect(runner, MariaDbServer.Password);
        Run(gui, "executeQuery", "query", "select * from person");
        // insert asks for each column through fieldRequest, which sends these values. v_id stays
        // empty, and the row still gets id 4.
        gui.SetVariable("v_name", "Zoë", false, true);
        gui.SetVariable("v_city", "Zürich", false, true);
        gui.SetVariable("v_note", "new", false, true);
        Run(gui, "insert");
        Assert.Equal("4", gui.GetReferenceValue(null, "records"));
        // The client prints rows tab-separated, one line each, with no header.
        Assert.Equal("4\tZoë\tZürich\tnew\n", m_server.Sql("SELECT * FROM person WHERE id=4"));

        // For the update the values again come from the v_ variables. v_id 4 names the new row and
        // v_city gives the new city, while name and note keep their inserted values.
        Run(gui, "getLastRecord");
        gui.SetVariable("v_id", "4", false, true);
        gui.SetVariable("v_city", "Genève", false, true);
        Run(gui, "update");
        Assert.Equal("4\tZoë\tGenève\tnew\n", m_server.Sql("SELECT * FROM person WHERE id=4"));

        Run(gui, "executeQuery", "query", "select * from person");
        Run(gui, "getNextRecord");
        // After the new query getNextRecord moves from record 1 to record 2, id 2, which is
        // deleted.
        Run(gui, "deleteRecord");
        Assert.Equal("3", gui.GetReferenceValue(null, "records"));
        Assert.Equal("1\n3\n4\n", m_server.Sql("SELECT id FROM person ORDER BY id"));
        // After the delete, position 2 holds Bo, id 3, and its fields are loaded.
        Assert.Equal("Bo|2", gui.GetReferenceValue(null, "f_name") + "|" + gui.GetReferenceValue(null, "current"));
        gui.Dispose();
      }
    }

    [Fact]
    public void WrongPasswordAndBadQueryAreReported()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        // The wrong password fails during connect, and the failure shows in an error box that the
        // runner records and closes.
        FlexGUI gui = Connect(runner, "wrong");
        WaitFor(() => runner.Messages.Count > 0);
        Assert.Contains(runner.Messages, m => m.Contains("'mysql_real_connect' returned NULL"));
        Assert.Contains(" DISCONNECTED", gui.GetReferenceValue(null, "states"));
        Run(gui, "Stop");
        gui.Dispose();
      }
      using (GuiRunner runner = new GuiRunner())
      {
        FlexGUI gui = Connect(runner, MariaDbServer.Password);
        // A query on a missing table returns "false" at once, and the server's error text reaches
        // an error box, possibly later, hence the wait.
        Assert.Equal("false", Run(gui, "executeQuery", "query", "select * from nothere"));
        WaitFor(() => runner.Messages.Count > 0);
        Assert.Contains(runner.Messages, m => m.Contains("doesn't exist"));
        gui.Dispose();
      }
    }

    [Fact]
    public void ProgramEndsAfterStop()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        // The XML is changed so the program drives itself. The form's load event fires btn's
        // click, and when the state event sees CONNECTED it stops the plug-in and quits.
        string xml = runner.Write("stop.xml", Xml(MariaDbServer.Password).Replace("%[port]", m_server.Port.ToString())
          .Replace("<form name='main'>", "<form name='main'><event name='load'><action name='event' control='btn' p1='click'/></event>")
          .Replace("%[state]'/>", "%[state]'/><if condition='%[state]==CONNECTED'><action name='db.Stop'/><action name='quit'/></if>"));
        // Runs under mono as a process of its own, because whether the whole program ends can only
        // be seen from outside it.
        ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + typeof(FlexGUIApp).Assembly.Location + "\" \"" + xml + "\"")
        {
          UseShellExecute = false, WorkingDirectory = runner.Dir, RedirectStandardError = true
        };
        using (Process process = Process.Start(info))
        {
          bool b_exited = process.WaitForExit(30000);
          // Killed so a program that hangs does not outlive the test.
          if (!b_exited) process.Kill();
          Assert.True(b_exited, "FlexGUI still runs after Stop and quit: " + process.StandardError.ReadToEnd());
          Assert.Equal("", process.StandardError.ReadToEnd());
        }
      }
    }
  }
}
