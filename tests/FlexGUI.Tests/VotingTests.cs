/*
 * Tests the voting plug-in and the simulated conference plug-in, both loaded from
 * FlexPlugInTms.dll into a FlexGUI form. Each test writes or names files in the runner's folder
 * and builds a form in which plug-in "p" appends its events to the text box through textappend
 * actions. It drives the form by clicking buttons whose click events hold lists of actions.
 * Results are checked in the logged text and in the runner's messages, and the saved agenda and
 * trace files are read back with XPath. Voting tests call EndOfResultThread after a vote is
 * stopped, before the form is disposed.
 */
using System.IO;
using System.Xml;
using FlexPlugIn;
using Xunit;

namespace FlexGUI.Tests
{
  /// <summary>
  /// The voting plug-in on an XML agenda and the conference simulated in the PC, both from
  /// FlexPlugInTms.dll as FlexGUI loads them; the events they raise are written into the text box
  /// "log".
  /// </summary>
  public class VotingTests
  {
    /// <summary>
    /// The DLL is found beside the FlexGUI assembly, not beside the test assembly.
    /// </summary>
    static readonly string s_dll = Path.Combine(Path.GetDirectoryName(typeof(FlexGUI).Assembly.Location), "FlexPlugInTms.dll");

    /// <summary>
    /// Two items, each with numbered options that votes and results refer to: Budget, secret, with
    /// Yes and No; Minutes, not secret, with Yes, No and Abstain.
    /// </summary>
    const string Agenda = @"<Agenda>
  <TranslationList><Translation ISO='ENG'><Language>English</Language></Translation></TranslationList>
  <Title ISO='ENG'>Meeting</Title><Comment ISO='ENG'>Test</Comment>
  <ItemList>
    <Item><Title ISO='ENG'>Budget</Title><Comment ISO='ENG'>Adopt it</Comment>
      <Voting secret='true'><OptionList><Option ID='1' Name='Yes' ISO='ENG'/><Option ID='2' Name='No' ISO='ENG'/></OptionList></Voting></Item>
    <Item><Title ISO='ENG'>Minutes</Title><Comment ISO='ENG'>Approve them</Comment>
      <Voting><OptionList><Option ID='1' Name='Yes' ISO='ENG'/><Option ID='2' Name='No' ISO='ENG'/><Option ID='3' Name='Abstain' ISO='ENG'/></OptionList></Voting></Item>
  </ItemList>
</Agenda>";

    /// <summary>
    /// Each entry ends with ';', so the text box reads like "start;stop;".
    /// </summary>
    static string Log(string text) => "<action name='textappend' control='log' p1='" + text + ";'/>";

    /// <summary>A form with the plug-in "p" of the type, its events logged, and one button per action list.</summary>
    static string Xml(string cls, string events, params string[] buttons)
    {
      string xml = @"<flexgui mainform='main'>
  <global>
    <plugin type='t'><dll>" + s_dll + "</dll><class>" + cls + @"</class></plugin>
    <variable name='OptionName' value=''/><variable name='OptionNumberOfVotes' value=''/><variable name='ret' value=''/>
  </global>
  <gui><form name='main'>
    <plugin type='t' name='p'>" + events + @"</plugin>
    <textbox name='log'/>";
      for (int i = 0; i < buttons.Length; i++)
      {
        // Buttons are named b0, b1 and so on, in the order the action lists are given, matching
        // the index that Click takes.
        xml += "<button name='b" + i + "'><event name='click'>" + buttons[i] + "</event></button>";
      }
      return xml + "</form></gui></flexgui>";
    }

    /// <summary>
    /// Runs the click event of button b&lt;index&gt; directly instead of simulating a mouse click.
    /// </summary>
    static void Click(FlexGUI gui, int button) { gui.FindFlexControl("b" + button).HandleEvent(null, "click", null, "", true); }

    static string LogText(FlexGUI gui) => gui.GetReferenceValue(null, "log.text");

    /// <summary>
    /// itemset logs the index and title; clientVoted logs each vote, where a cancel shows optionID
    /// -1; result logs every option other than OptionID 0 with its name, votes, total and voters.
    /// </summary>
    static string VotingEvents =
      "<event name='itemset'>" + Log("item %[VotingItemIndex] %[Title]") + "</event>" +
      "<event name='clientVoted'>" + Log("voted %[controlID]=%[optionID]") + "</event>" +
      "<event name='start'>" + Log("start") + "</event><event name='stop'>" + Log("stop") + "</event>" +
      "<event name='result'><if condition='%[OptionID]!=0'>" + Log("result %[OptionID] %[OptionName] %[OptionNumberOfVotes]/%[NumberOfVotes] %[OptionControls]") + "</if></event>";

    /// <summary>
    /// The result thread of a voting ends within 500 ms of its stop; it is let end here, as the
    /// test run would abort it.
    /// </summary>
    static void EndOfResultThread() { System.Threading.Thread.Sleep(600); }

    /// <summary>
    /// Loads the file afresh, so each call sees what was last saved.
    /// </summary>
    static XmlDocument Read(string path)
    {
      XmlDocument doc = new XmlDocument();
      doc.Load(path);
      return doc;
    }

    [Fact]
    public void AgendaVotesAreCountedSavedAndReadBackFromTheSavedFile()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        // Write puts the agenda text into the runner's folder and returns its path.
        string agenda = runner.Write("agenda.xml", Agenda);
        string saved = Path.Combine(runner.Dir, "result.xml");
        string trace = Path.Combine(runner.Dir, "trace.xml");
        // Button 0 opens the agenda, steps to Minutes and saves under a new name; button 1 votes
        // while tracing; button 2 reopens the saved file; button 3 compares files.
        FlexGUI gui = runner.Load(Xml("FlexPlugInVoting", VotingEvents,
          "<action name='p.OpenVotingAgenda' fileName='" + agenda + "'/><action name='p.NextVotingItem'/>" +
          "<action name='p.ChangeVotingAgendaFileName' fileName='" + saved + "'/><action name='p.SaveAgenda' b_individualVotes='true' b_overwriteFile='true'/>",
          "<action name='p.TraceVoteStart' fileName='" + trace + "'/><action name='p.StartVoting'/><action name='p.Vote' controlID='1' optionID='2'/><action name='p.Vote' controlID='2' optionID='1'/>" +
          "<action name='p.Vote' controlID='3' optionID='1'/><action name='p.Vote' controlID='2' optionID='2'/><action name='p.CancelVote' controlID='3'/>" +
          "<action name='p.StopVoting' b_individualVotes='true' b_overwriteFile='false'/><action name='p.TraceVoteStop'/>",
          "<action name='p.OpenVotingAgenda' fileName='" + saved + "'/><action name='p.NextVotingItem'/>",
          "<action name='p.CompairAgendaVotingResults' fileName1='" + saved + "' fileName2='" + saved + "' return='ret'/>" + Log("same %[ret]") +
          "<action name='p.CompairAgendaVotingResults' fileName1='" + saved + "' fileName2='" + agenda + "' return='ret'/>" + Log("other %[ret]")));
        Click(gui, 0);
        Assert.Contains("item 0 Budget;", LogText(gui));
        Assert.Contains("item 1 Minutes;", LogText(gui));
        // Votes: control 1 No; control 2 Yes then No; control 3 Yes then cancelled. That leaves No
        // with 2 of 2 votes, from controls 1 and 2, and Yes with 0.
        Click(gui, 1);
        // A changed vote counts once, a cancelled one not at all.
        Assert.Contains("start;", LogText(gui));
        // The last two votes, control 2 changing to No and control 3 cancelling with -1, are
        // logged in that order.
        Assert.Contains("voted 2=2;voted 3=-1;", LogText(gui));
        Assert.Contains("result 2 No 2/2 1,2,;", LogText(gui));
        Assert.Contains("stop;", LogText(gui));
        EndOfResultThread();

        // The results were saved into the item of the file, with who voted for what.
        XmlNode result = Read(saved).SelectSingleNode("Agenda/ItemList/Item[2]/Voting/ResultList");
        // Item[2] is XPath's 1-based index, the Minutes item that was voted on.
        Assert.Equal("2", result.Attributes["NumberOfVotes"].Value);
        Assert.Equal("0", result.SelectSingleNode("Option[@ID='1']").Attributes["NumberOfVotes"].Value);
        Assert.Equal("2", result.SelectSingleNode("Option[@ID='2']").Attributes["NumberOfVotes"].Value);
        Assert.Equal(2, result.SelectNodes("Option[@ID='2']/VotingControl").Count);
        Assert.Equal(2, Read(saved).SelectNodes("Agenda/ItemList/Item").Count);
        // The first item's secret flag is kept in the saved file.
        Assert.Equal("true", Read(saved).SelectSingleNode("Agenda/ItemList/Item[1]/Voting/@secret").Value);

        // The trace holds each vote, and the events between start and stop.
        XmlDocument traced = Read(trace);
        // Index 4 is the fifth vote, control 3's cancel, which is stored with OptionID -1.
        Assert.Equal("3", traced.SelectNodes("Votes/Vote")[4].Attributes["ControlID"].Value);
        Assert.Equal("-1", traced.SelectNodes("Votes/Vote")[4].Attributes["OptionID"].Value);
        // One clientVoted entry per vote action, the cancel included: five in all.
        Assert.Equal(5, traced.SelectNodes("Votes/clientVoted").Count);
        Assert.NotNull(traced.SelectSingleNode("Votes/stop"));

        // Opened again, the item shows the saved results.
        gui.FindFlexControl("log").SetProperty("text", "", false);
        // The log was cleared, so only the reopened file's events are checked.
        Click(gui, 2);
        Assert.Contains("result 2 No 2/2 1,2,;", LogText(gui));

        // Two loadings of one file compare equal; the file without results does not.
        Click(gui, 3);
        // CompairAgendaVotingResults returns 0 for equal files, which is logged as "same 0;".
        Assert.Contains("same 0;", LogText(gui));
        // The original agenda has no results, so comparing it with the saved file does not give 0.
        Assert.DoesNotContain("other 0;", LogText(gui));
        gui.Dispose();
      }
    }

    [Fact]
    public void ARejectedNewItemLeavesTheAgendaToStepAndCountVotes()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        string agenda = runner.Write("agenda.xml", Agenda);
        FlexGUI gui = runner.Load(Xml("FlexPlugInVoting", VotingEvents,
          "<action name='p.OpenVotingAgenda' fileName='" + agenda + "'/><action name='p.AppendNewItem' title='Bad title' comment='c' votingOptions='Yes@No'/>",
          "<action name='p.NextVotingItem'/><action name='p.InsertNewItem' title='Bad title' comment='c' votingOptions='Yes@No'/>" +
          "<action name='p.ChangeCurrentItem' title='Bad title' comment='c' votingOptions='Yes@No'/><action name='p.StartVoting'/><action name='p.Vote' controlID='4' optionID='1'/>" +
          "<action name='p.StopVoting' b_individualVotes='false' b_overwriteFile='false'/>"));
        Click(gui, 0);
        // AppendNewItem is rejected, and the agenda stays open with its two items.
        Assert.Contains(runner.Messages, m => m.Contains("Error while creating new item"));
        Click(gui, 1);
        // There are three messages after both clicks, yet stepping to Minutes and voting still
        // work.
        Assert.Equal(3, runner.Messages.Count);
        Assert.Contains("item 1 Minutes;", LogText(gui));
        EndOfResultThread();
        // Control 4's vote for option 1 is saved into the agenda file itself, since no other file
        // name was set.
        Assert.Equal("1", Read(agenda).SelectSingleNode("Agenda/ItemList/Item[2]/Voting/ResultList/Option[@ID='1']/@NumberOfVotes").Value);
        gui.Dispose();
      }
    }

    [Fact]
    public void VoteOutsideVotingIsRefused()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        string agenda = runner.Write("agenda.xml", Agenda);
        FlexGUI gui = runner.Load(Xml("FlexPlugInVoting", VotingEvents,
          "<action name='p.OpenVotingAgenda' fileName='" + agenda + "'/><action name='p.Vote' controlID='4' optionID='1'/>",
          "<action name='p.StartVoting'/><action name='p.StopVoting' b_individualVotes='false' b_overwriteFile='false'/><action name='p.Vote' controlID='5' optionID='1'/>"));
        // The vote before StartVoting is refused.
        Click(gui, 0);
        // Start, then stop, then a vote after the stop, which is also refused.
        Click(gui, 1);
        Assert.Contains("stop;", LogText(gui));
        // Neither vote raised clientVoted.
        Assert.DoesNotContain("voted", LogText(gui));
        EndOfResultThread();
        gui.Dispose();
      }
    }

    [Fact]
    public void SecretVoteNamesNoVoter()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        string agenda = runner.Write("agenda.xml", Agenda);
        // Secret is set as a property on Minutes, which the agenda does not mark secret.
        FlexGUI gui = runner.Load(Xml("FlexPlugInVoting", VotingEvents,
          "<action name='p.OpenVotingAgenda' fileName='" + agenda + "'/><action name='p.NextVotingItem'/><property name='p' Secret='true'/>" +
          "<action name='p.StartVoting'/><action name='p.Vote' controlID='7' optionID='1'/><action name='p.StopVoting' b_individualVotes='true' b_overwriteFile='false'/>"));
        Click(gui, 0);
        // The voter list after "1/1 " is empty.
        Assert.Contains("result 1 Yes 1/1 ;", LogText(gui));
        EndOfResultThread();
        XmlNode voting = Read(agenda).SelectSingleNode("Agenda/ItemList/Item[2]/Voting");
        // The secret flag set by the property is saved into the item.
        Assert.Equal("true", voting.Attributes["secret"].Value);
        Assert.Equal("1", voting.SelectSingleNode("ResultList/Option[@ID='1']/@NumberOfVotes").Value);
        // No VotingControl element is found under the item, although b_individualVotes was true.
        Assert.Null(voting.SelectSingleNode(".//VotingControl"));
        gui.Dispose();
      }
    }

    [Fact]
    public void ItemsInsertedIntoANewAgendaAtTheStartAndPastTheEnd()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        string saved = Path.Combine(runner.Dir, "new.xml");
        // Button 0 builds a new agenda, inserting at index 0, at 5 (past the end of the two items
        // then present) and at -1, then saves; button 1 is clicked first, before any agenda
        // exists.
        FlexGUI gui = runner.Load(Xml("FlexPlugInVoting", VotingEvents,
          "<action name='p.NewVotingAgenda'/><action name='p.ChangeVotingAgendaFileName' fileName='" + saved + "'/>" +
          "<action name='p.InsertVotingItem' title='First' comment='c1' index='0' optionList='1,Yes|2,No' ISO='lang0'/>" +
          "<action name='p.InsertVotingItem' title='Last' comment='c2' index='5' optionList='1,Yes|2,No' ISO='lang0'/>" +
          "<action name='p.InsertVotingItem' title='Start' comment='c0' index='-1' optionList='1,Yes' ISO='lang0'/>" +
          "<action name='p.SaveAgenda' b_individualVotes='false' b_overwriteFile='true'/>",
          "<action name='p.DeleteCurrentItem'/><action name='p.InsertNewItem' title='ENG##T' comment='ENG##c' votingOptions='ENG##Y@N'/>" +
          "<action name='p.AppendNewItem' title='ENG##T' comment='ENG##c' votingOptions='ENG##Y@N'/>"));
        // With no agenda open there is no item to delete, and a new item is refused with an error.
        Click(gui, 1);
        // Exactly two messages, from InsertNewItem and AppendNewItem; DeleteCurrentItem adds none.
        Assert.Equal(2, runner.Messages.Count);
        Assert.Contains(runner.Messages, m => m.Contains("FlexPlugInVoting.InsertNewItem"));
        Assert.Contains(runner.Messages, m => m.Contains("FlexPlugInVoting.AppendNewItem"));
        Click(gui, 0);
        XmlNodeList items = Read(saved).SelectNodes("Agenda/ItemList/Item/Title");
        // Index -1 put Start first, and index 5 went to the end after First.
        Assert.Equal(new[] { "Start", "First", "Last" }, new[] { items[0].FirstChild.Value, items[1].FirstChild.Value, items[2].FirstChild.Value });
        // The agenda's own title and comment are saved as set.
        FlexPlugInVoting voting = (FlexPlugInVoting)gui.PlugInControlList.Find("p").FlexPlugInHandler.FlexPlugIn;
        // The plug-in's agenda object is changed in code, then saved through the method rather
        // than an action.
        voting.Agenda.Title = "Board";
        voting.Agenda.Comment = "Yearly";
        voting.SaveAgenda(false, true);
        Assert.Equal("Board|Yearly", Read(saved).SelectSingleNode("Agenda/Title").InnerText + "|" + Read(saved).SelectSingleNode("Agenda/Comment").InnerText);
        gui.Dispose();
      }
    }

    [Fact]
    public void ItemsAppendedChangedAndDeletedInTheTextFormatAreSavedOnce()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        string saved = Path.Combine(runner.Dir, "edit.xml");
        // Texts take the form ISO##text, with ';;' between languages and '@' between options:
        // "ENG##Yes@No;;NLD##Ja@Nee" gives option 2 "No" and "Nee".
        FlexGUI gui = runner.Load(Xml("FlexPlugInVoting", VotingEvents,
          "<action name='p.NewVotingAgenda'/><action name='p.ChangeVotingAgendaFileName' fileName='" + saved + "'/>" +
          "<action name='p.AppendNewItem' title='ENG##One;;NLD##Een' comment='ENG##c1;;NLD##o1' votingOptions='ENG##Yes@No;;NLD##Ja@Nee'/>" +
          "<action name='p.AppendNewItem' title='ENG##Two' comment='ENG##c2' votingOptions='ENG##A@B@C'/>",
          "<action name='p.ChangeCurrentItem' title='ENG##Three' comment='ENG##c3' votingOptions='ENG##X@Y'/>",
          "<action name='p.PreviousVotingItem'/><action name='p.DeleteCurrentItem'/>",
          "<action name='p.AppendNewItem' title='ENG##Four' comment='' votingOptions='ENG##Yes@No'/>"));
        // The file is read back after each click with no SaveAgenda action, so each edit writes
        // the file by itself.
        Click(gui, 0);
        XmlDocument doc = Read(saved);
        Assert.Equal(2, doc.SelectNodes("Agenda/ItemList/Item").Count);
        Assert.Equal("Een", doc.SelectSingleNode("Agenda/ItemList/Item[1]/Title/TranslationList/Translation[@ISO='NLD']").InnerText);
        // The NLD text of option 2 is stored as the Name attribute of its Translation element.
        Assert.Equal("Nee", doc.SelectSingleNode("Agenda/ItemList/Item[1]/Voting/OptionList/Option[@ID='2']/TranslationList/Translation").Attributes["Name"].Value);
        Assert.Equal(3, doc.SelectNodes("Agenda/ItemList/Item[2]/Voting/OptionList/Option").Count);
        // Changing the current item, the second one, replaces it rather than adding another.
        Click(gui, 1);
        doc = Read(saved);
        Assert.Equal(2, doc.SelectNodes("Agenda/ItemList/Item").Count);
        Assert.Equal("Three", doc.SelectSingleNode("Agenda/ItemList/Item[2]/Title").FirstChild.Value);
        // Stepping back to the first item and deleting it leaves "Three" as the only item.
        Click(gui, 2);
        doc = Read(saved);
        Assert.Equal(1, doc.SelectNodes("Agenda/ItemList/Item").Count);
        Assert.Equal("Three", doc.SelectSingleNode("Agenda/ItemList/Item[1]/Title").FirstChild.Value);
        // An item may have no comment.
        Click(gui, 3);
        doc = Read(saved);
        Assert.Equal("Four", doc.SelectSingleNode("Agenda/ItemList/Item[2]/Title").FirstChild.Value);
        // The empty comment is saved as an empty Comment element.
        Assert.Equal("", doc.SelectSingleNode("Agenda/ItemList/Item[2]/Comment").InnerText);
        Assert.Empty(runner.Messages);
        gui.Dispose();
      }
    }

    /// <summary>
    /// Logs microphones going on, off or into request, and stream start and stop with channel and
    /// port.
    /// </summary>
    static string PcEvents =
      "<event name='micon'>" + Log("on %[Micro]") + "</event><event name='micoff'>" + Log("off %[Micro]") + "</event>" +
      "<event name='micrequest'>" + Log("request %[Micro]") + "</event>" +
      "<event name='micstreamon'>" + Log("stream %[Micro] %[Channel] %[Port]") + "</event>" +
      "<event name='micstreamoff'>" + Log("streamoff %[Micro] %[Channel]") + "</event>";

    /// <summary>
    /// id and micro both get the microphone number.
    /// </summary>
    static string Toggle(int micro, bool b_overrule) => "<action name='p.ToggleMicrophone' id='" + micro + "' micro='" + micro + "' b_overruleRequest='" + (b_overrule ? "true" : "false") + "'/>";

    [Fact]
    public void PcMicrophonesAreCappedAndEachOnHoldsAStreamSlotInTheSynchronizeList()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        string toggles = "";
        // Nine microphones, 11 to 19, are each toggled on with overrule.
        for (int micro = 11; micro <= 19; micro++) toggles += Toggle(micro, true);
        FlexGUI gui = runner.Load(Xml("FlexPlugInTmsPC", PcEvents, "<action name='p.Start' config='127.0.0.1:5000'/>" + toggles, Toggle(11, true)));
        Click(gui, 0);
        // The eighth microphone, 18, gets stream channel 8; the ninth, 19, never comes on, so at
        // most eight are on.
        Assert.Contains("on 18;stream 18 8 5007;", LogText(gui));
        Assert.DoesNotContain("on 19;", LogText(gui));

        // The synchronize list, as a display joining late gets it: one stream per microphone on.
        EventSyncList list = ((FlexPlugInTmsPC)gui.PlugInControlList.Find("p").FlexPlugInHandler.FlexPlugIn).CreateSynchronizeList();
        // Each argument list's Owner holds its event name; the micstreamon lists name the
        // microphones that are on.
        string streams = "";
        foreach (FlexInterop.FlexArgList args in list)
        {
          if ((string)args.Owner == "micstreamon") streams += args["Micro"] + ",";
        }
        Assert.Equal("11,12,13,14,15,16,17,18,", streams);

        // Off frees the slot.
        Click(gui, 1);
        // Toggling 11 again turns it off and frees channel 1, the first channel given out.
        Assert.Contains("off 11;streamoff 11 1;", LogText(gui));
        gui.Dispose();
      }
    }

    [Fact]
    public void PcClearedRequestLeavesTheRequestList()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        FlexGUI gui = runner.Load(Xml("FlexPlugInTmsPC", PcEvents,
          "<action name='p.SetMicrophoneMode' mode='REQUEST'/>" + Toggle(3, false) + "<action name='p.ClearRequest' Number='3'/>" + Toggle(3, false)));
        Click(gui, 0);
        Assert.Contains("request 3;off 3;request 3;", LogText(gui));
        gui.Dispose();
      }
    }
  }
}
