/*
 * Integration tests that drive the database voting plug-in through a FlexGUI built from generated
 * XML, against the MariaDB class fixture. The constructor rebuilds the database before each test,
 * and Connect loads the GUI and clicks the button whose click event sets the web GUI properties
 * and connects. Actions go through Run as "voting.<action>" with name/value pairs. Plug-in events
 * write into GUI variables, which the tests read back through Var. Because the results arrive
 * through the GUI's message loop, WaitFor pumps it until a condition holds, and Dispose frees the
 * GUI before the runner.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FlexInterop;
using FlexPlugIn;
using Xunit;

namespace FlexGUI.Tests
{
  /// <summary>
  /// The database voting plug-in (014) as FlexGUI loads it, against a private MariaDB with the
  /// plug-in's schema file and the data each test inserts.
  /// </summary>
  public class DatabaseVotingTests : IClassFixture<MariaDbServer>, IDisposable
  {
    /// <summary>
    /// Folder of the test assembly, where the schema file and the plug-in DLL are looked up.
    /// </summary>
    static readonly string s_bin = Path.GetDirectoryName(typeof(DatabaseVotingTests).Assembly.Location);
    readonly MariaDbServer m_server;
    readonly GuiRunner m_runner = new GuiRunner();
    /// <summary>
    /// Set by Connect so that Dispose can free it; stays null in a test that never connects, such
    /// as the one that starts FlexGUI as a separate process.
    /// </summary>
    FlexGUI m_gui;

    // Agenda 1 with a static list of four delegates: an opening, a motion (majority 50.5 %, quorum
    // 50 % of the delegates) and an election with a run-off when no candidate wins; agenda 2 without
    // a static list, users 1 and 3 online in the database.
    public DatabaseVotingTests(MariaDbServer server)
    {
      // xUnit builds a new instance for each test, so every test starts from a dropped and
      // recreated database with only the rows below. The lft/rgt pairs order the items inside an
      // agenda. User 5 sits on the list but may not vote, and group 1 holds users 2 and 3.
      m_server = server;
      m_server.Sql("DROP DATABASE " + MariaDbServer.Database + "; CREATE DATABASE " + MariaDbServer.Database + "; USE " + MariaDbServer.Database + ";\n" +
        File.ReadAllText(Path.Combine(s_bin, "dbvoting-schema.sql")) + @"
INSERT INTO agenda (id, name, static_delegatelist) VALUES (1, 'Meeting', 1), (2, 'Other', 0);
INSERT INTO agendaitem (id, agenda_id, name, description, lft, rgt, type) VALUES
  (1, 1, 'Opening', '', 1, 2, 0), (2, 1, 'Motion', 'm', 3, 4, 2), (3, 1, 'Chair', 'c', 5, 6, 2), (4, 2, 'Question', 'q', 1, 2, 2);
INSERT INTO votingitem (agendaitem_id, name, majority, quorum, quorum_type, use_priority) VALUES
  (2, 'Motion', 50.5, 50, 1, 1), (3, 'Chair', 50, 2, 0, 1), (4, 'Question', 50, 0, 0, 0);
INSERT INTO votingoption (id, name) VALUES (1, 'Yes'), (2, 'No'), (3, 'Abstain'), (4, 'Anna'), (5, 'Ben'), (6, 'Carla');
INSERT INTO votingoptionspervotingitem (votingitem_id, votingoption_id, rank, always_on, can_be_result, priority) VALUES
  (2, 1, 1, 0, 1, 1), (2, 2, 2, 0, 1, 2), (3, 4, 1, 0, 1, 1), (3, 5, 2, 0, 1, 2), (3, 6, 3, 0, 1, 3), (3, 3, 4, 1, 0, 4), (4, 1, 1, 0, 1, 1);
INSERT INTO user (id, name, online) VALUES (1, 'A', 1), (2, 'B', 0), (3, 'C', 1), (4, 'D', 0), (5, 'E', 0);
INSERT INTO staticdelegatelist (agenda_id, user_id, allowed_to_vote) VALUES (1, 1, 1), (1, 2, 1), (1, 3, 1), (1, 4, 1), (1, 5, 0);
INSERT INTO delegategroup (id, name) VALUES (1, 'G');
INSERT INTO delegatespergroup (delegategroup_id, delegate_id) VALUES (1, 2), (1, 3);");
    }

    /// <summary>
    /// Each event handler stores its parameters in a variable. The vote handler starts its value
    /// with %[votes], so every vote appends to the earlier ones, which is why the expected vote
    /// strings begin with a space. The button's click handler first points the web GUI pages at url
    /// and the runner's folder, then connects.
    /// </summary>
    string Xml(string password, string url) => @"<flexgui mainform='main'>
  <global>
    <plugin type='dbvoting'><dll>" + Path.Combine(s_bin, "FlexPlugInTms.dll") + @"</dll><class>FlexPlugInDatabaseVoting</class></plugin>
  </global>
  <gui><form name='main'>
    <plugin type='dbvoting' name='voting'>
      <event name='agendaopen'><variable name='opened' value='%[id] %[title]'/></event>
      <event name='agendaItemChanged'><variable name='item' value='%[agendaItemId]/%[votingItemId]/%[itemName]'/></event>
      <event name='agendaitemstatuschanged'><variable name='status' value='%[id] %[status]'/></event>
      <event name='vote'><variable name='votes' value='%[votes] %[userid]:%[votingitem]:%[votingoption]'/></event>
      <event name='start'><variable name='state' value='start %[manual]'/></event>
      <event name='stop'><variable name='state' value='stop %[type]'/></event>
      <event name='itemhandled'><variable name='handled' value='%[handled] %[agendaitem]'/></event>
      <event name='votingprogress'><variable name='progress' value='%[numberOfVotes]/%[maxNumberOfVotes]/%[maxQuorumVotes]/%[maxTotalVotes]'/></event>
      <event name='quorumchanged'><variable name='quorum' value='%[numberOfDelegates]/%[numberOfRequiredDelegates]/%[quorumReached]'/></event>
      <event name='mysqlstate'><variable name='mysql' value='%[mysql]|%[info]'/></event>
    </plugin>
    <button name='btn'><event name='click'>
      <property name='voting' WebGuiUrl='" + url + "' WebGuiDirectory='" + m_runner.Dir + @"/'/>
      <action name='voting.ConnectToDatabase' server='" + MariaDbServer.Host + "' port='" + m_server.Port + "' username='" + MariaDbServer.User +
      "' password='" + password + "' database='" + MariaDbServer.Database + @"'/>
    </event></button>
  </form></gui></flexgui>";

    /// <summary>
    /// args holds name, value pairs, so "id", "1" becomes one argument id=1; an odd count throws at
    /// args[i + 1]. The returned string is what the voting action answers, such as "true" or
    /// "false".
    /// </summary>
    static string Run(FlexGUI gui, string action, params string[] args)
    {
      FlexArgList list = new FlexArgList();
      for (int i = 0; i < args.Length; i += 2) list.Add(args[i], args[i + 1]);
      return gui.Execute("voting." + action, list);
    }

    static string Var(FlexGUI gui, string name) => gui.GetReferenceValue(null, name);

    /// <summary>
    /// Gives up after 300 pumps without asserting, so the callers check the result themselves; the
    /// first test also uses it as a timed wait.
    /// </summary>
    static void WaitFor(Func<bool> condition)
    {
      for (int i = 0; i < 300 && !condition(); i++) GuiRunner.Pump();
    }

    /// <summary>Connects, the web GUI pages pointed at url (default: a free port of 127.0.0.1, where nothing answers) and the runner's folder.</summary>
    FlexGUI Connect(string password, string url = null)
    {
      m_gui = m_runner.Load(Xml(password, url ?? FreeUrl()));
      // The click runs the button's handler, which sets the web GUI properties before
      // ConnectToDatabase.
      m_gui.FindFlexControl("btn").HandleEvent(null, "click", null, "", true);
      return m_gui;
    }

    static string FreeUrl()
    {
      // The port is free but nothing binds it here, so page requests to this URL fail unless a
      // test listens on it.
      return "http://127.0.0.1:" + GuiRunner.FreePort() + "/";
    }

    public void Dispose()
    {
      // Null when the test never called Connect.
      m_gui?.Dispose();
      m_runner.Dispose();
    }

    /// <summary>
    /// Reaches the plug-in object itself, so GetAgendas can be called directly rather than through
    /// an action.
    /// </summary>
    static FlexPlugInDatabaseVoting Plugin(FlexGUI gui) => (FlexPlugInDatabaseVoting)gui.PlugInControlList.Find("voting").FlexPlugInHandler.FlexPlugIn;

    [Fact]
    public void AgendaOpensStepsAndSetsItemsAndItsPagesAreSaved()
    {
      // A local web server answers every request with "page " plus the requested path, so each
      // saved file shows which URL the plug-in fetched.
      using (HttpListener web = new HttpListener())
      {
        string url = FreeUrl();
        web.Prefixes.Add(url);
        web.Start();
        // GetContext throws once the listener is disposed at the end of the using block; the catch
        // ends the loop, and IsBackground keeps the thread from holding the test process open.
        new Thread(() =>
        {
          try
          {
            while (true)
            {
              HttpListenerContext context = web.GetContext();
              byte[] page = System.Text.Encoding.UTF8.GetBytes("page " + context.Request.RawUrl);
              context.Response.OutputStream.Write(page, 0, page.Length);
              context.Response.Close();
            }
          }
          catch (Exception) { }
        }) { IsBackground = true }.Start();

        FlexGUI gui = Connect(MariaDbServer.Password, url);
        ArrayList agendas = Plugin(gui).GetAgendas();
        Assert.Equal("Meeting,Other", ((DBAgenda)agendas[0]).Name + "," + ((DBAgenda)agendas[1]).Name);

        Run(gui, "OpenAgenda", "id", "1");
        Assert.Equal("1 Meeting", Var(gui, "opened"));
        Assert.Equal("1//Opening", Var(gui, "item"));
        // Opening the agenda fetched the agenda page and saved it as c_agenda.php in the runner's
        // folder.
        Assert.Equal("page /agenda.php?agenda_id=1&agendaControl=0", File.ReadAllText(Path.Combine(m_runner.Dir, "c_agenda.php")));
        Run(gui, "NextAgendaItem");
        Run(gui, "NextAgendaItem");
        Assert.Equal("3//Chair", Var(gui, "item"));
        // With three items, this third Next stays on Chair, which is why Previous then lands on
        // Motion.
        Run(gui, "NextAgendaItem");
        Run(gui, "PreviousAgendaItem");
        Assert.Equal("2//Motion", Var(gui, "item"));

        Run(gui, "SetAgendaItem", "agendaItemId", "M::2::3", "votingItemId", "M::3");
        // The M:: prefix is dropped, so agendaItemId "M::2::3" shows as 2::3 and votingItemId
        // "M::3" as 3.
        Assert.Equal("2::3/3/Motion", Var(gui, "item"));
        Assert.Equal("page /votingresults.php?id=M::3", File.ReadAllText(Path.Combine(m_runner.Dir, "c_votingresults.php")));
        Run(gui, "SetAgendaItemStatus", "id", "M::1", "status", "closed");
        Assert.Equal("1 closed", Var(gui, "status"));
        // Sql returns each row on its own line, with the columns separated by tabs.
        Assert.Equal("closed\n", m_server.Sql("SELECT status FROM agendaitem WHERE id=1"));
        Assert.Empty(m_runner.Messages);

        // A count that keeps failing while voting runs is reported once a pass of the progress.
        m_server.Sql("DROP PROCEDURE SELECT_NUMBER_OF_VOTES");
        // Voting starts on the motion with one user; every progress count then fails because its
        // procedure is gone.
        Run(gui, "SetAgendaItem", "agendaItemId", "M::2", "votingItemId", "M::2");
        Run(gui, "AddUser", "id", "1");
        Stopwatch watch = Stopwatch.StartNew();
        Run(gui, "StartVoting", "manualEntrance", "false");
        WaitFor(() => watch.ElapsedMilliseconds > 2500);
        Run(gui, "StopVoting");
        int failures = m_runner.Messages.FindAll(m => m.Contains("while calculation progress")).Count;
        // The upper bound allows one message a second plus one; for example, 2.6 s elapsed gives 2
        // + 1 = 3.
        Assert.InRange(failures, 1, watch.ElapsedMilliseconds / 1000 + 1);
      }
    }

    [Fact]
    public void VotesOfUsersPersonsGroupsAndAllAreCountedWithTheQuorum()
    {
      FlexGUI gui = Connect(MariaDbServer.Password);
      Run(gui, "OpenAgenda", "id", "1");
      Run(gui, "SetAgendaItem", "agendaItemId", "M::2", "votingItemId", "M::2");
      Run(gui, "AddUser", "id", "1");
      Run(gui, "CheckRequiredQuorum", "numberOfDelegates", "1");
      // 50 % of the four delegates allowed to vote.
      Assert.Equal("1/2/false", Var(gui, "quorum"));
      // Users 2 to 5 join and user 5 leaves again, so four users allowed to vote are present,
      // above the two required.
      foreach (string id in new[] { "2", "3", "4", "5" }) Run(gui, "AddUser", "id", id);
      Run(gui, "RemoveUser", "id", "5");
      Assert.Equal("true", Run(gui, "QuorumReached"));

      Run(gui, "StartVoting", "manualEntrance", "false");
      Assert.Equal("start false", Var(gui, "state"));
      // Vote answers "true" when the vote is accepted while voting runs.
      Assert.Equal("true", Run(gui, "Vote", "vote", "2:1", "userId", "1"));
      Run(gui, "VoteForPerson", "vote", "2:2", "userId", "1", "originalUserId", "4");
      Run(gui, "VoteForGroup", "vote", "2:1", "userId", "1", "groupId", "1");
      Assert.Equal(" 1:2:1 4:2:2 1:2:2 2:2:1 3:2:1 1:2:1", Var(gui, "votes"));
      // Four votes of four possible, with two needed for the quorum.
      WaitFor(() => Var(gui, "progress") == "4/4/2/4");
      Assert.Equal("4/4/2/4", Var(gui, "progress"));
      // The same option again withdraws a vote.
      Run(gui, "VoteForAll", "vote", "2:1", "userId", "9");
      Assert.Equal("1\tNULL\n2\tNULL\n3\tNULL\n4\t1\n", m_server.Sql("SELECT user_id, votingoption_id FROM delegatevotes WHERE votingitem_id=2 ORDER BY user_id"));
      // Clears user 4's vote, leaving user 3's new vote as the only one with an option.
      Run(gui, "ResetVoteForPerson", "id", "4");
      Run(gui, "Vote", "vote", "2:2", "userId", "3");
      Assert.Equal("3\t2\n", m_server.Sql("SELECT user_id, votingoption_id FROM delegatevotes WHERE votingoption_id IS NOT NULL"));

      Run(gui, "StopVoting");
      Assert.Equal("stop 2", Var(gui, "state"));
      Assert.Equal(" 2 2", Var(gui, "handled"));
      // Once voting has stopped, a vote is refused with "false".
      Assert.Equal("false", Run(gui, "Vote", "vote", "2:1", "userId", "1"));
      Assert.Equal("handled\thandled\n", m_server.Sql("SELECT v.status, a.status FROM votingitem v JOIN agendaitem a ON a.id=v.agendaitem_id WHERE a.id=2"));
      Assert.Empty(m_runner.Messages);
    }

    [Fact]
    public void WithoutAStaticListTheOnlineUsersOfTheDatabaseVote()
    {
      FlexGUI gui = Connect(MariaDbServer.Password);
      Run(gui, "OpenAgenda", "id", "2");
      Run(gui, "SetAgendaItem", "agendaItemId", "M::4", "votingItemId", "M::4");
      // User 2 is offline in the database and agenda 2 has no static list, so the vote below is
      // not recorded.
      Run(gui, "AddUser", "id", "2");
      Run(gui, "StartVoting", "manualEntrance", "true");
      Run(gui, "Vote", "vote", "4:1", "userId", "2");
      Assert.Equal("", Var(gui, "votes"));
      // Loads the online users 1 and 3 as voters, so user 3's vote counts; the rows show no row
      // for user 2.
      Run(gui, "UpdateOnlineUsersVoting");
      Run(gui, "Vote", "vote", "4:1", "userId", "3");
      Assert.Equal(" 3:4:1", Var(gui, "votes"));
      Assert.Equal("1\tNULL\n3\t1\n", m_server.Sql("SELECT user_id, votingoption_id FROM delegatevotes ORDER BY user_id"));
      Run(gui, "StopVoting");
      Assert.Empty(m_runner.Messages);
    }

    [Fact]
    public void MajorityOf50Point5IsDecidedAndATieGetsARunOffWhileCancelDropsTheVotes()
    {
      FlexGUI gui = Connect(MariaDbServer.Password);
      Run(gui, "OpenAgenda", "id", "1");
      foreach (string id in new[] { "1", "2", "3", "4" }) Run(gui, "AddUser", "id", id);

      // 2 of 3 votes is more than 50.5 %: no run-off.
      Run(gui, "SetAgendaItem", "agendaItemId", "M::2", "votingItemId", "M::2");
      // Two yes votes of three is about 66.7 %, above the 50.5 % majority, so no run-off item is
      // added.
      Run(gui, "StartVoting", "manualEntrance", "true");
      Run(gui, "Vote", "vote", "2:1", "userId", "1");
      Run(gui, "Vote", "vote", "2:1", "userId", "2");
      Run(gui, "Vote", "vote", "2:2", "userId", "3");
      Run(gui, "StopVoting");
      Assert.Equal("3\n", m_server.Sql("SELECT COUNT(*) FROM agendaitem WHERE agenda_id=1"));

      // Anna and Ben tie: a run-off of the two and the always-on abstention follows the item.
      Run(gui, "SetAgendaItem", "agendaItemId", "M::3", "votingItemId", "M::3");
      Run(gui, "StartVoting", "manualEntrance", "false");
      // Anna, Ben and the abstention get one vote each; the abstention may not be a result, so
      // Anna and Ben tie.
      Run(gui, "Vote", "vote", "3:4", "userId", "1");
      Run(gui, "Vote", "vote", "3:5", "userId", "2");
      Run(gui, "Vote", "vote", "3:3", "userId", "3");
      Run(gui, "StopVoting");
      // The run-off becomes item 5, placed after Chair (rgt 6) with lft 7 and rgt 8.
      Assert.Equal("5\tBallotering: Chair\t7\t8\n", m_server.Sql("SELECT id, name, lft, rgt FROM agendaitem WHERE id > 4"));
      Assert.Equal("Ballotering: Chair\t2\t4,5,3\n", m_server.Sql("SELECT name, use_priority, (SELECT GROUP_CONCAT(votingoption_id ORDER BY id) FROM votingoptionspervotingitem WHERE votingitem_id=5) FROM votingitem WHERE agendaitem_id=5"));
      Assert.Equal("/5/", Var(gui, "item"));

      // The run-off is voted on and cancelled: its votes go, its status says so.
      Run(gui, "StartVoting", "manualEntrance", "false");
      Run(gui, "Vote", "vote", "5:4", "userId", "1");
      // Clearing state lets the next assertion prove that CancelVoting itself raised the stop
      // event.
      gui.SetVariable("state", "", false, true);
      Run(gui, "CancelVoting");
      Assert.Equal("stop 2", Var(gui, "state"));
      Assert.Equal("0\tcancelled\tcancelled\n", m_server.Sql("SELECT (SELECT COUNT(*) FROM delegatevotes WHERE votingitem_id=5), v.status, a.status FROM votingitem v JOIN agendaitem a ON a.id=v.agendaitem_id WHERE a.id=5"));
      Assert.Empty(m_runner.Messages);
    }

    [Fact]
    public void ProgramEndsWhileVoting()
    {
      // The load event clicks the button, opens agenda 1, sets the motion, adds user 1 and starts
      // voting; the first votingprogress event then quits the program while voting runs.
      string xml = m_runner.Write("voting.xml", Xml(MariaDbServer.Password, FreeUrl())
        .Replace("<form name='main'>", "<form name='main'><event name='load'><action name='event' control='btn' p1='click'/>" +
          "<action name='voting.OpenAgenda' id='1'/><action name='voting.SetAgendaItem' agendaItemId='M::2' votingItemId='M::2'/>" +
          "<action name='voting.AddUser' id='1'/><action name='voting.StartVoting' manualEntrance='false'/></event>")
        .Replace("<event name='votingprogress'>", "<event name='votingprogress'><action name='quit'/>"));
      // Runs FlexGUIApp under mono as its own process, with the runner's folder as the working
      // directory and standard error captured.
      ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + typeof(FlexGUIApp).Assembly.Location + "\" \"" + xml + "\"")
      {
        UseShellExecute = false, WorkingDirectory = m_runner.Dir, RedirectStandardError = true
      };
      using (Process process = Process.Start(info))
      {
        // Waits up to 30 s and kills the process if it is still running, so a hanging quit fails
        // the test instead of blocking it.
        bool b_exited = process.WaitForExit(30000);
        if (!b_exited) process.Kill();
        Assert.True(b_exited, "FlexGUI still runs after quit: " + process.StandardError.ReadToEnd());
        Assert.Equal("", process.StandardError.ReadToEnd());
        Assert.Equal(0, process.ExitCode);
      }
      // User 1's row remains, without a vote, after the program quits mid-vote.
      Assert.Equal("1\tNULL\n", m_server.Sql("SELECT user_id, votingoption_id FROM delegatevotes"));
    }

    [Fact]
    public void WrongPasswordIsReported()
    {
      FlexGUI gui = Connect("wrong");
      // Waits for the connection error message and for both the opened and the Disconnected
      // entries in the mysql variable.
      WaitFor(() => m_runner.Messages.Count > 0 && Var(gui, "mysql").Contains("Disconnected") && Var(gui, "mysql").Contains("opened"));
      Assert.Contains(m_runner.Messages, m => m.Contains("Error in database connection") && m.Contains("'mysql_real_connect' returned NULL"));
      // opened is reported on the caller's thread, connecting and its end on the connect thread
      string mysql = Var(gui, "mysql");
      // The handler separates entries with "|", and the appended "|" lets the match succeed even
      // when the opened entry comes last.
      Assert.Contains("|Connection has been opened.|", mysql + "|");
      Assert.True(mysql.IndexOf("|Connecting to MySQL database.") >= 0 && mysql.IndexOf("|Connecting to MySQL database.") < mysql.IndexOf("|Disconnected from MySQL database."), mysql);
    }
  }
}
