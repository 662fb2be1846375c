/*
 * Tests the settings dialog that FlexGUI builds from the userconfig elements inside its variables.
 * Each test loads a configuration through GuiRunner and opens the dialog through Show or Dialog. A
 * WinForms timer then finds the visible FormFlexConfig, hands its rows to the test's edit action
 * and clicks OK or Cancel. Afterwards the test checks the variable values, the settings.xml
 * written into the runner's folder, and the messages the runner collected. The timer has to be
 * running before the dialog is shown, because the call that shows it returns only after the dialog
 * closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FlexControl;
using Xunit;

namespace FlexGUI.Tests
{
  public class UserConfigTests
  {
    /// <summary>
    /// Three variables sit in category 'a' and 'color' sits in category 'b', so a dialog for 'a'
    /// has three rows and one for every category has four. Xml replaces the text SOUND with the
    /// checkbox's initial value, so a test can pass a value that is not boolean, such as
    /// Xml("yes").
    /// </summary>
    const string Settings = @"<flexgui mainform='main'>
  <global>
    <userconfig file='settings.xml'>
      <category name='a' text='General' backcolor='FFFFFFFF' forecolor='FF000000' width='500' height='300' namewidth='150'/>
    </userconfig>
    <variable name='user' value='anna'><userconfig text='User' category='a' type='textbox'/></variable>
    <variable name='sound' value='SOUND'><userconfig text='Sound' category='a' type='checkbox'/></variable>
    <variable name='volume' value='3'>
      <userconfig text='Volume' category='a' type='trackbar'><data name='minimum'>0</data><data name='maximum'>10</data><data name='step'>1</data></userconfig>
    </variable>
    <variable name='color' value='FF102030'><userconfig text='Colour' category='b' type='dlgcolor'/></variable>
  </global>
</flexgui>";

    static string Xml(string sound) { return Settings.Replace("SOUND", sound); }

    /// <summary>
    /// Runs run while the settings dialog it opens is driven: edit gets the rows, then OK (or
    /// Cancel) is clicked.
    /// </summary>
    static T Dialog<T>(Func<T> run, bool b_ok, Action<List<PanelItem>> edit)
    {
      // The timer polls every 20 ms until the dialog is visible, and the using block disposes it
      // once run has returned.
      using (Timer timer = new Timer { Interval = 20 })
      {
        timer.Tick += delegate
        {
          // Only a visible FormFlexConfig counts, so a form that exists but is not yet shown is
          // skipped until a later tick.
          FormFlexConfig form = Application.OpenForms.OfType<FormFlexConfig>().FirstOrDefault(f => f.Visible);
          if (form == null) return;
          // The timer is stopped before the rows are edited and the button clicked, so the dialog
          // is driven exactly once.
          timer.Stop();
          // Find searches all nested controls and takes the first match. Every child of pnlValues
          // is cast to PanelItem, so any other kind of child would throw here.
          edit(form.Controls.Find("pnlValues", true)[0].Controls.Cast<PanelItem>().ToList());
          ((Button)form.Controls.Find(b_ok ? "btnOK" : "btnCancel", true)[0]).PerformClick();
        };
        timer.Start();
        // run is called after Start, so the ticks fire while run waits on the dialog, and its
        // result is returned once the dialog has closed.
        return run();
      }
    }

    static bool Show(FlexGUI gui, string category, bool b_ok, Action<List<PanelItem>> edit)
    {
      return Dialog(() => gui.UserConfigShow(category, false), b_ok, edit);
    }

    [Fact]
    public void DialogHasOneRowPerSettingOfItsCategory_OkAppliesAndSaves_CancelDrops()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        FlexGUI gui = runner.Load(Xml("true"));
        List<string> names = null;
        // Cancel returns false, keeps "anna" although the first row was edited, and writes no
        // settings file. The row names come back in the order of the variables.
        Assert.False(Show(gui, "a", false, items => { names = items.Select(i => i.FlexValueConfig.Text).ToList(); items[0].Value = "bob"; }));
        Assert.Equal(new[] { "User", "Sound", "Volume" }, names);
        Assert.Equal("anna", gui.GetVariableStringValue("user"));
        Assert.False(File.Exists(Path.Combine(runner.Dir, "settings.xml")));

        int rows = 0;
        // A null category shows every setting, including 'color' from category 'b', which gives
        // four rows.
        Assert.True(Show(gui, null, true, items =>
        {
          rows = items.Count;
          items[0].Value = "bob";
          // The checkbox and trackbar rows are changed through their inner controls. 7 lies within
          // the trackbar's 0 to 10 range.
          items.Single(i => i.FlexValueConfig.Type == "checkbox").Controls.OfType<CheckBox>().Single().Checked = false;
          items.Single(i => i.FlexValueConfig.Type == "trackbar").Controls.OfType<TrackBar>().Single().Value = 7;
        }));
        Assert.Equal(4, rows);
        Assert.Equal("bob", gui.GetVariableStringValue("user"));
        Assert.Equal("false", gui.GetVariableStringValue("sound"));
        Assert.Equal("7", gui.GetVariableStringValue("volume"));
        // OK writes the file with the variable serialized using double-quoted attributes.
        Assert.Contains("<variable name=\"user\" value=\"bob\" />", File.ReadAllText(Path.Combine(runner.Dir, "settings.xml")));

        // A folder typed into a directory row is what OK keeps.
        FlexGUI withDir = runner.Load(Xml("true").Replace("</global>", "<variable name='dir' value='/a'><userconfig text='Dir' category='c' type='dlgdirectory'/></variable></global>"));
        Assert.True(Show(withDir, "c", true, items => items[0].Controls.OfType<TextBox>().Single().Text = "/b"));
        Assert.Equal("/b", withDir.GetVariableStringValue("dir"));
        Assert.Empty(runner.Messages);
      }
    }

    [Fact]
    public void SavedValuesComeBackAtNextStart_CommandLineWins_ResetRestoresInitialValue()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        // Rows 0 and 2 of category 'a' are User and Volume; OK saves them into settings.xml for
        // the loads that follow.
        Show(runner.Load(Xml("true")), "a", true, items => { items[0].Value = "bob"; items[2].Value = "7"; });

        FlexGUI next = runner.Load(Xml("true"));
        Assert.Equal("bob", next.GetVariableStringValue("user"));
        Assert.Equal("7", next.GetVariableStringValue("volume"));
        FlexValueList commandLine = new FlexValueList();
        commandLine.Add(new FlexValue(null, "variable", "user", "carl", null));
        // The command-line list replaces only 'user'; 'volume' keeps its saved 7.
        next.OverrideVariables(commandLine);
        Assert.Equal("carl", next.GetVariableStringValue("user"));
        Assert.Equal("7", next.GetVariableStringValue("volume"));

        string shown = null;
        Show(runner.Load(Xml("true")), "a", true, items =>
        {
          shown = items[0].Value;
          // The row still shows the saved "bob". Its "R" button brings back the initial value,
          // which OK then saves, so the next load reads "anna".
          items[0].Controls.OfType<Button>().Single(b => b.Text == "R").PerformClick();
        });
        Assert.Equal("bob", shown);
        Assert.Equal("anna", runner.Load(Xml("true")).GetVariableStringValue("user"));
        Assert.Empty(runner.Messages);
      }
    }

    [Fact]
    public void ConfigOnTheCommandLineShowsEverySettingAndSaves()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        string path = runner.Write("flexgui.xml", Xml("true"));
        int rows = 0;
        // The "config" argument opens the dialog for every category, so there are four rows; Run
        // itself returns false.
        Assert.False(Dialog(() => runner.Run(new[] { path, "config" }, null), true, items => { rows = items.Count; items[0].Value = "bob"; }));
        Assert.Equal(4, rows);
        Assert.Equal("bob", runner.Load(Xml("true")).GetVariableStringValue("user"));
        Assert.Empty(runner.Messages);
      }
    }

    [Fact]
    public void CheckboxValueThatIsNotBooleanIsReportedAndItsRowLeftOut()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        // The value "yes" is not boolean, so the checkbox row for 'sound' is not built.
        FlexGUI gui = runner.Load(Xml("yes"));
        List<string> names = null, labels = null;
        Assert.True(Show(gui, "a", true, items =>
        {
          names = items.Select(i => i.FlexValueConfig.Text).ToList();
          // The labels come from the first control of the row's grandparent. Comparing them with
          // the row names shows that the label of the dropped row is left out as well.
          labels = items[0].Parent.Parent.Controls[0].Controls.Cast<Label>().Select(l => l.Text).ToList();
        }));
        Assert.Equal(new[] { "User", "Volume" }, names);
        Assert.Equal(names, labels);
        // The variable keeps its value, and exactly one message names the setting.
        Assert.Equal("yes", gui.GetVariableStringValue("sound"));
        Assert.Single(runner.Messages);
        Assert.Contains("Setting 'sound'", runner.Messages[0]);
      }
    }
  }
}
