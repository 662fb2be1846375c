/*
 * Tests for the T-ReX player window: TReXRunner runs FrmTReXPlay modally in a temporary folder
 * that is also the current directory, so user settings and relative session paths land there. A
 * Windows Forms timer on the same thread finds every other modal dialog, records its caption and
 * texts, and answers it by the Handle and Answer hooks, by the Files queue for file dialogs, or by
 * its accept button. Each test script runs from a timer tick after the window is shown and reaches
 * private fields and handlers by reflection through Get and Call. It also writes its own WAV and
 * session files to play.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using TReX;
using Xunit;

namespace FlexGUI.Tests
{
  /// <summary>
  /// Runs the TReX player window as Main creates it, in a folder of its own (its user settings are
  /// saved there); every dialog it opens is recorded and answered (by default with its first
  /// button), so nothing waits on a user.
  /// </summary>
  public class TReXRunner : IDisposable
  {
    /// <summary>
    /// A new GUID-named folder per runner keeps each test's settings and files apart.
    /// </summary>
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "trex-test-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Each entry is the dialog's caption, then ": ", then the text of its labels and text boxes,
    /// one per line.
    /// </summary>
    public readonly List<string> Dialogs = new List<string>();
    /// <summary>Handles a dialog itself (true) before it is answered.</summary>
    public Func<Form, bool> Handle = form => false;
    /// <summary>The files the next file dialogs choose.</summary>
    public readonly Queue<string> Files = new Queue<string>();
    /// <summary>The answer to a dialog by its caption; null takes its first button.</summary>
    public Func<string, DialogResult?> Answer = caption => null;
    /// <summary>
    /// This is the Windows Forms timer, so its ticks run on the GUI thread, also inside the modal
    /// loops of ShowDialog and message boxes.
    /// </summary>
    readonly Timer m_timer = new Timer();
    readonly string m_cwd = Environment.CurrentDirectory;

    public TReXRunner()
    {
      Directory.CreateDirectory(Dir);
      // The current directory is changed for the whole process until Dispose puts it back.
      Environment.CurrentDirectory = Dir;
      m_timer.Interval = 20;
      m_timer.Tick += delegate { AnswerDialogs(); };
      m_timer.Start();
    }

    /// <summary>
    /// Collects the text of all labels and text boxes at any depth, in control order, each followed
    /// by a newline.
    /// </summary>
    static string Texts(Control control)
    {
      StringBuilder sb = new StringBuilder();
      foreach (Control c in control.Controls)
      {
        if (c is TextBoxBase || c is Label) sb.Append(c.Text).Append('\n');
        sb.Append(Texts(c));
      }
      return sb.ToString();
    }

    void AnswerDialogs()
    {
      // The open forms are copied first, because answering a dialog closes it and changes
      // Application.OpenForms while it is being walked.
      List<Form> forms = new List<Form>();
      foreach (Form form in Application.OpenForms) forms.Add(form);
      foreach (Form form in forms)
      {
        // Only visible modal dialogs are handled; the player window itself is skipped.
        if (!form.Modal || form is FrmTReXPlay || !form.Visible) continue;
        Dialogs.Add(form.Text + ": " + Texts(form));
        // A form that Handle takes is neither answered nor closed here; Handle must do that
        // itself.
        if (Handle(form)) continue;
        // A file dialog is answered by the queue only while it holds a name; with an empty queue
        // it falls through to the caption answer.
        if (form.GetType().Name == "DialogForm" && Files.Count > 0)
        {
          // a file dialog: the next file name, then its Open or Save button
          foreach (Control c in form.Controls)
          {
            // The editable combo box takes the file name; a drop-down-list combo box is left as it
            // is.
            if (c is ComboBox && ((ComboBox)c).DropDownStyle != ComboBoxStyle.DropDownList) c.Text = Files.Dequeue();
          }
          foreach (Control c in form.Controls)
          {
            if (c is Button && (c.Text == "Open" || c.Text == "Save")) ((Button)c).PerformClick();
          }
          continue;
        }
        DialogResult? answer = Answer(form.Text);
        // Setting DialogResult on a modal form closes it with that result.
        if (answer.HasValue) form.DialogResult = answer.Value;
        else if (form.AcceptButton != null) form.AcceptButton.PerformClick();
        else form.Close();
      }
    }

    public static T Get<T>(object o, string field)
    {
      // Public and non-public instance fields are searched; a name that does not exist leaves
      // GetField with null and fails on GetValue.
      return (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(o);
    }

    public static object Call(object o, string method, params object[] args)
    {
      // Only non-public instance methods are found; the handlers called this way are private.
      return o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
    }

    /// <summary>
    /// Opens the window with args, runs script once it is shown, then closes it (Exit asks first).
    /// </summary>
    public void Run(Action<FrmTReXPlay> script, params string[] args)
    {
      // The args go to the form's constructor, for example the path of a session to open.
      FrmTReXPlay form = new FrmTReXPlay(args);
      Timer start = new Timer();
      start.Interval = 50;
      start.Tick += delegate
      {
        // The timer is stopped first, so the script runs only once.
        start.Stop();
        try { script(form); }
        finally { form.Close(); }
      };
      form.Shown += delegate { start.Start(); };
      form.ShowDialog();
      start.Dispose();
      form.Dispose();
      // Any error or exception box the window opened during the run fails the test here.
      Assert.DoesNotContain(Dialogs, d => d.StartsWith("Exception error") || d.StartsWith("Error: "));
    }

    /// <summary>A mono 16-bit PCM WAV file of a 440 Hz tone.</summary>
    public string WriteWav(string name, double seconds, int rate)
    {
      string path = Path.Combine(Dir, name);
      // For example, 3 s at 8000 Hz gives 24000 frames and 48000 data bytes.
      int frames = (int)(seconds * rate);
      using (BinaryWriter bw = new BinaryWriter(File.Create(path)))
      {
        // The RIFF size is the file length minus 8: 36 header bytes after it plus the data. For
        // 48000 data bytes that is 48036, and the file is 48044 bytes with its 44-byte header.
        bw.Write(Encoding.ASCII.GetBytes("RIFF")); bw.Write(36 + frames * 2); bw.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        // fmt chunk: size 16, PCM (1), one channel, the rate, the byte rate at 2 bytes a frame,
        // block align 2 and 16 bits.
        bw.Write(16); bw.Write((short)1); bw.Write((short)1); bw.Write(rate); bw.Write(rate * 2); bw.Write((short)2); bw.Write((short)16);
        bw.Write(Encoding.ASCII.GetBytes("data")); bw.Write(frames * 2);
        // Amplitude 8000 of the 16-bit range.
        for (int i = 0; i < frames; i++) bw.Write((short)(8000 * Math.Sin(2 * Math.PI * 440 * i / rate)));
      }
      return path;
    }

    /// <summary>A session file of one recording of the given length with one track per name, each playing wav.</summary>
    public string WriteSession(string name, string wav, int seconds, params string[] tracks)
    {
      // The duration is written as 0:00 followed by the seconds with at least two digits, for
      // example 3 becomes "0:00:03".
      StringBuilder sb = new StringBuilder("<session><recording duration=\"0:00:" + seconds.ToString("00") + "\">");
      // All tracks play the same WAV file.
      foreach (string track in tracks) sb.Append("<track name=\"" + track + "\"><media file=\"" + wav + "\"/></track>");
      string path = Path.Combine(Dir, name);
      File.WriteAllText(path, sb.Append("</recording></session>").ToString());
      return path;
    }

    public static void Pump(int ms)
    {
      // The wall-clock end is fixed first; events are handled every 10 ms until it is reached.
      DateTime end = DateTime.Now.AddMilliseconds(ms);
      while (DateTime.Now < end) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
    }

    public void Dispose()
    {
      m_timer.Dispose();
      Environment.CurrentDirectory = m_cwd;
      // An IOException while deleting is ignored, and the folder is left behind.
      try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
  }

  public class TReXTests
  {
    [Fact]
    public void WindowOpensInDemoModeAndRefusesALicenceFile()
    {
      using (TReXRunner runner = new TReXRunner())
      {
        runner.Run(form =>
        {
          MenuStrip menu = TReXRunner.Get<MenuStrip>(form, "mnuMain");
          // The first item's text is trimmed before comparing; the other three are compared as
          // they are.
          Assert.Equal(new[] { "File", "Markers", "Setup", "Help" }, new[] { menu.Items[0].Text.Trim(), menu.Items[1].Text, menu.Items[2].Text, menu.Items[3].Text });
          Assert.False(TReXRunner.Get<ToolStripMenuItem>(form, "markerToolStripMenuItem").Enabled);
          Assert.False(TReXRunner.Get<Panel>(form, "pnlMarkers").Visible);
          Assert.True(TReXRunner.Get<ToolStripMenuItem>(form, "browseLicenseToolStripMenuItem").Available);
          TReX.TReX trex = TReXRunner.Get<TReX.TReX>(form, "m_trex");
          string licence = Path.Combine(runner.Dir, "trex.lic");
          // The licence file is written by the test; UseLicenseFile must refuse it and leave the
          // application in demo mode.
          File.WriteAllText(licence, "licensed=true");
          Assert.False(trex.LicenseApplication.UseLicenseFile(licence, false));
          Assert.True(trex.LicenseApplication.DemoTranscription);
          // the shipped settings: the window colour, the volume wheel
          Assert.Equal(Color.FromArgb(unchecked((int)0xFF1E1E1E)), form.BackColor);
          Assert.Equal(80, TReXRunner.Get<Control>(form, "wheVolume").GetType().GetProperty("Value").GetValue(TReXRunner.Get<Control>(form, "wheVolume")));
        });
        // The licence notice and the exit question are both shown during one run.
        Assert.Contains(runner.Dialogs, d => d.StartsWith("License information: ") && d.Contains("demo mode"));
        Assert.Contains(runner.Dialogs, d => d.StartsWith("Exit T-ReX ?"));
      }
    }

    [Fact]
    public void AboutWindowShowsTheApplication()
    {
      using (TReXRunner runner = new TReXRunner())
      {
        runner.Run(form => TReXRunner.Get<ToolStripMenuItem>(form, "aboutToolStripMenuItem1").PerformClick());
        Assert.Contains(runner.Dialogs, d => d.StartsWith("About T-ReX Transcription: ") && d.Contains("Version"));
      }
    }

    [Fact]
    public void ExitSavesChangedSettingsThatTheNextStartReads()
    {
      using (TReXRunner runner = new TReXRunner())
      {
        // Closing after the volume change writes the user config in the runner folder, and the
        // next run of the window reads it back.
        runner.Run(form => ((trex.src.AudioControl)TReXRunner.Get<Control>(form, "wheVolume")).Value = 33);
        Assert.Contains("name=\"playbackStereoOutVolume\" value=\"33\"", File.ReadAllText(Path.Combine(runner.Dir, "trex-userconfig.xml")));
        int volume = 0;
        runner.Run(form => volume = ((trex.src.AudioControl)TReXRunner.Get<Control>(form, "wheVolume")).Value);
        Assert.Equal(33, volume);
        // an exit that is not confirmed keeps the window and saves nothing
        File.Delete(Path.Combine(runner.Dir, "trex-userconfig.xml"));
        // Answering No to the exit question keeps the window open.
        runner.Answer = caption => caption == "Exit T-ReX ?" ? DialogResult.No : (DialogResult?)null;
        runner.Run(form =>
        {
          form.Close();
          Assert.True(form.Visible);
          // Clearing the answer before the script returns lets the final Close be confirmed, and
          // that confirmed exit writes the config again.
          runner.Answer = caption => null;
        });
        Assert.True(File.Exists(Path.Combine(runner.Dir, "trex-userconfig.xml")));
      }
    }

    /// <summary>
    /// The player state, play offset and play configuration are private fields, read through
    /// reflection.
    /// </summary>
    static PLAYER_STATE State(FrmTReXPlay form) { return TReXRunner.Get<PLAYER_STATE>(form, "m_state"); }
    static int Offset(FrmTReXPlay form) { return TReXRunner.Get<int>(form, "m_playOffset"); }
    static PlayConfig Config(FrmTReXPlay form) { return TReXRunner.Get<PlayConfig>(form, "m_playConfig"); }

    [Fact]
    public void SessionFromAWavFileIsSavedAndOpenedAgain()
    {
      using (TReXRunner runner = new TReXRunner())
      {
        string wav = runner.WriteWav("talk.wav", 3, 8000);
        string txs = Path.Combine(runner.Dir, "talk.txs");
        runner.Run(form =>
        {
          // The file name is queued before the menu click, so the file dialog that the click opens
          // takes it.
          runner.Files.Enqueue(wav);
          TReXRunner.Get<ToolStripMenuItem>(form, "fromAudioFileToolStripMenuItem").PerformClick();
          Assert.Equal(PLAYER_STATE.READY, State(form));
          Assert.True(Config(form).Session.Changed);
          Assert.Equal(TimeSpan.FromSeconds(3), Config(form).Recording.Duration);
          runner.Files.Enqueue(txs);
          TReXRunner.Get<ToolStripMenuItem>(form, "saveSessionAsToolStripMenuItem").PerformClick();
          // Saving the session clears its changed flag.
          Assert.False(Config(form).Session.Changed);
        });
        // The session file is passed as the window's argument, so it is opened at start.
        runner.Run(form =>
        {
          Assert.Equal(PLAYER_STATE.READY, State(form));
          Assert.Equal(txs, Config(form).Session.SessionFile);
          Assert.Equal(1, Config(form).Session.RecordingList.Count);
          Assert.Equal(TimeSpan.FromSeconds(3), Config(form).Recording.Duration);
          Assert.Equal(wav, ((trex.Media)Config(form).MediaList[0]).FileName);
        }, txs);
        // and from the session overview of the sessions folder
        Directory.CreateDirectory(Path.Combine(runner.Dir, "sessions"));
        File.Copy(txs, Path.Combine(runner.Dir, "sessions", "talk.txs"));
        // The overview dialog is handled by choosing its first entry and accepting it.
        runner.Handle = dialog =>
        {
          if (!(dialog is trex.FrmSessionOverview)) return false;
          ((ListBox)dialog.Controls[0]).SelectedIndex = 0;
          ((Button)dialog.AcceptButton).PerformClick();
          return true;
        };
        runner.Run(form =>
        {
          TReXRunner.Get<ToolStripMenuItem>(form, "fromSessionOverviewToolStripMenuItem").PerformClick();
          Assert.Equal(PLAYER_STATE.READY, State(form));
          // The session file is kept relative to the current directory, which is the runner
          // folder.
          Assert.Equal(Path.Combine("sessions", "talk.txs"), Config(form).Session.SessionFile);
        });
      }
    }

    [Fact]
    public void PlayPausesBacksUpToTheStartAndPlaysToTheEnd()
    {
      using (TReXRunner runner = new TReXRunner())
      {
        string txs = runner.WriteSession("s.txs", runner.WriteWav("a.wav", 2.5, 8000), 2, "a");
        runner.Run(form =>
        {
          // The click handlers take (sender, e), and null is passed for both.
          TReXRunner.Call(form, "btnPlayStart_Click", null, null);
          Assert.Equal(PLAYER_STATE.PLAY, State(form));
          List<int> offsets = new List<int>();
          // Eight offsets are sampled 100 ms apart during playback of a 2.5 s file.
          for (int i = 0; i < 8; i++) { TReXRunner.Pump(100); offsets.Add(Offset(form)); }
          Assert.True(offsets[7] > offsets[0] && offsets[0] >= 0, string.Join(",", offsets));
          TReXRunner.Call(form, "btnPlayPause_Click", null, null);
          Assert.Equal(PLAYER_STATE.PAUSE, State(form));
          // an offset event already on its way may still come; the engine's clock holds
          FlexPlugIn.FlexPlugInAudioMatrix matrix = TReXRunner.Get<TReX.TReX>(form, "m_trex").m_audioMatrix;
          // The offset is read from the audio engine at IO 1, not from the window.
          int paused = matrix.IOGetParamInt(1, "offset");
          TReXRunner.Pump(400);
          Assert.Equal(paused, matrix.IOGetParamInt(1, "offset"));
          Assert.True(Offset(form) <= paused);
          // Fast back puts the offset at 0.
          TReXRunner.Call(form, "btnPlayFBCK_Click", null, null);
          Assert.Equal(0, Offset(form));
          TReXRunner.Call(form, "btnPlayStart_Click", null, null);
          Assert.Equal(PLAYER_STATE.PLAY, State(form));
          // The loop waits up to 6 s for playback to end by itself and leave PLAY.
          for (int i = 0; i < 60 && State(form) == PLAYER_STATE.PLAY; i++) TReXRunner.Pump(100);
          Assert.Equal(PLAYER_STATE.READY, State(form));
        }, txs);
      }
    }

    [Fact]
    public void PlayStopAndPlayAgainOpensNoErrorBox()
    {
      using (TReXRunner runner = new TReXRunner())
      {
        string txs = runner.WriteSession("s.txs", runner.WriteWav("a.wav", 2, 8000), 2, "a");
        runner.Run(form =>
        {
          for (int i = 0; i < 2; i++)
          {
            // A second start after a stop must not open an error box; Run's closing check would
            // find one in Dialogs.
            TReXRunner.Call(form, "btnPlayStart_Click", null, null);
            Assert.Equal(PLAYER_STATE.PLAY, State(form));
            TReXRunner.Call(form, "btnPlayStop_Click", null, null);
          }
        }, txs);
      }
    }

    [Fact]
    public void AStripsVolumeReachesItsOwnMixerInput()
    {
      using (TReXRunner runner = new TReXRunner())
      {
        string txs = runner.WriteSession("s.txs", runner.WriteWav("a.wav", 3, 8000), 3, "a", "b", "c", "d");
        // the user's maximum of channel strips replaces the shipped one (10)
        File.WriteAllText(Path.Combine(runner.Dir, "trex-userconfig.xml"), "<userconfig><variable name=\"playbackMaximumChannels\" value=\"3\"/></userconfig>");
        runner.Run(form =>
        {
          trex.src.Channel[] strips = TReXRunner.Get<trex.src.Channel[]>(form, "m_channelList");
          Assert.Equal(new[] { true, true, true, false }, new[] { strips[0].Visible, strips[1].Visible, strips[2].Visible, strips[3].Visible });
          // Strip 2 is given number 0, and the check of input 2 below expects no target for it.
          strips[1].Number = 0;
          TReXRunner.Call(form, "btnPlayStart_Click", null, null);
          Assert.Equal(PLAYER_STATE.PLAY, State(form));
          TrackBar left = TReXRunner.Get<TrackBar>(strips[2], "sldLeft");
          strips[2].Muted = false;
          // 50 on the slider times the wheel's 80 as a fraction (0.8) gives the expected 40.
          left.Value = 50;
          FlexPlugIn.FlexPlugInAudioMatrix matrix = TReXRunner.Get<TReX.TReX>(form, "m_trex").m_audioMatrix;
          // strip 3 feeds input 3 of the left mixer, at its volume times the volume wheel (80)
          Assert.Equal("40", matrix.ApfBlockGetParam(101, "ampTarget 3 1"));
          Assert.Equal("", matrix.ApfBlockGetParam(101, "ampTarget 2 1"));
          TReXRunner.Call(form, "btnPlayStop_Click", null, null);
        }, txs);
      }
    }

    [Fact]
    public void ClosingAChangedSessionAsksToSaveIt()
    {
      using (TReXRunner runner = new TReXRunner())
      {
        string txs = runner.WriteSession("s.txs", runner.WriteWav("a.wav", 1, 8000), 1, "a");
        runner.Run(form =>
        {
          ToolStripMenuItem close = TReXRunner.Get<ToolStripMenuItem>(form, "closeToolStripMenuItem");
          // Setting the duration and adding a marker change the session, so closing asks about
          // saving it.
          Config(form).Recording.Duration = TimeSpan.FromSeconds(1);
          Config(form).Recording.MarkerList.Add("User", null, "m", "", DateTime.Now, TimeSpan.FromSeconds(0.5), false);
          // Cancel on the save question stops the close, and the state stays READY.
          runner.Answer = caption => caption == "Save session ?" ? DialogResult.Cancel : (DialogResult?)null;
          close.PerformClick();
          Assert.Equal(PLAYER_STATE.READY, State(form));
          // Yes saves the session and closes it, so the state goes to IDLE and the file gets the
          // marker.
          runner.Answer = caption => caption == "Save session ?" ? DialogResult.Yes : (DialogResult?)null;
          close.PerformClick();
          Assert.Equal(PLAYER_STATE.IDLE, State(form));
        }, txs);
        Assert.Equal(2, runner.Dialogs.FindAll(d => d.StartsWith("Save session ?")).Count);
        Assert.Contains("name=\"m\"", File.ReadAllText(txs));
      }
    }

    /// <summary>
    /// Depth-first, in control order, so the index of a check box follows its place in the dialog.
    /// </summary>
    static void CheckBoxes(Control control, List<CheckBox> list)
    {
      foreach (Control c in control.Controls)
      {
        if (c is CheckBox) list.Add((CheckBox)c);
        CheckBoxes(c, list);
      }
    }

    static void WaitWhile(Func<bool> condition, int ms)
    {
      // Polls every 50 ms while the condition holds, at most ms / 50 times; for 5000 that is 100
      // polls. On timeout it returns without failing, and the caller's assertion decides.
      for (int i = 0; i < ms / 50 && condition(); i++) TReXRunner.Pump(50);
    }

    [Fact]
    public void SpaceInTheDemoAddsNoMarkerAndASavedMarkerIsDeletedInItsDialog()
    {
      using (TReXRunner runner = new TReXRunner())
      {
        string txs = runner.WriteSession("s.txs", runner.WriteWav("a.wav", 6, 8000), 6, "a");
        runner.Run(form =>
        {
          Assert.False(TReXRunner.Get<ToolStripMenuItem>(form, "markerToolStripMenuItem").Enabled);
          TReXRunner.Call(form, "btnPlayStart_Click", null, null);
          // Playback runs until at least 1000 ms have been played before the key is sent.
          WaitWhile(() => Offset(form) < 1000, 5000);
          // The key handler is called directly with a Space key; in the demo this must add no
          // marker and leave the session unchanged.
          TReXRunner.Call(form, "FrmTReXPlay_KeyDown", form, new KeyEventArgs(Keys.Space));
          TReXRunner.Call(form, "btnPlayStop_Click", null, null);
          Assert.Equal(0, Config(form).Recording.MarkerList.Count);
          Assert.False(Config(form).Session.Changed);
        }, txs);
        // A User marker at 1 s is written into the saved session file for the next run.
        File.WriteAllText(txs, File.ReadAllText(txs).Replace("</recording>",
          "<marker type=\"User\" id=\"\" name=\"u\" info=\"\" time=\"\" timeoffset=\"0:00:01\"/></recording>"));
        runner.Run(form =>
        {
          ralririx.src.MarkerList markers = Config(form).Recording.MarkerList;
          Assert.Equal(1, markers.Count);
          // deleted in its dialog, the marker is gone and the session is changed
          runner.Handle = dialog =>
          {
            if (!(dialog is trex.FrmMarker)) return false;
            foreach (Control c in dialog.Controls) if (c.Text == "Delete") ((Button)c).PerformClick();
            return true;
          };
          // The edit handler is called with the marker, which opens its dialog; Handle presses
          // Delete there.
          TReXRunner.Call(form, "m_timeLine_OnMarkerEdit", null, new ralririx.src.OnMarkerEditEventArgs((ralririx.src.Marker)markers[0]));
          Assert.Equal(0, markers.Count);
          Assert.True(Config(form).Session.Changed);
          runner.Answer = caption => caption == "Exit T-ReX ?" ? DialogResult.No : (DialogResult?)null;
        }, txs);
      }
    }

    [Fact]
    public void MarkerFilterHidesATypeAndIsReadBack()
    {
      using (TReXRunner runner = new TReXRunner())
      {
        string txs = runner.WriteSession("s.txs", runner.WriteWav("a.wav", 4, 8000), 4, "a");
        File.WriteAllText(txs, File.ReadAllText(txs).Replace("</recording>",
          "<marker type=\"User\" id=\"\" name=\"u\" info=\"\" time=\"\" timeoffset=\"0:00:01\"/>" +
          "<marker type=\"Split\" id=\"\" name=\"s\" info=\"\" time=\"\" timeoffset=\"0:00:02\"/></recording>"));
        runner.Run(form =>
        {
          TReX.TReX trex = TReXRunner.Get<TReX.TReX>(form, "m_trex");
          // The filter is made active with one rule: marker type equals "Split".
          trex.m_markerFilterList.Active = true;
          trex.m_markerFilterList.Add(ralririx.src.MarkerFilter.FILTER_FIELD.MARKER_TYPE, ralririx.src.MarkerFilter.FILTER_TYPE.EQUALS, "Split");
          // behind the licence: the menu is off in the demo, its handler is called
          TReXRunner.Call(form, "markersFilteringToolStripMenuItem_Click", null, null);
          // The Split marker at index 1 is hidden and the User marker stays shown.
          Assert.Equal(new[] { true, false }, new[] { ((ralririx.src.Marker)trex.m_timeLine.MarkerList[0]).Show, ((ralririx.src.Marker)trex.m_timeLine.MarkerList[1]).Show });
        }, txs);
        // The second run checks that the filter and its effect were saved with the session and
        // read back.
        runner.Run(form =>
        {
          TReX.TReX trex = TReXRunner.Get<TReX.TReX>(form, "m_trex");
          Assert.True(trex.m_markerFilterList.Active);
          Assert.Equal("Split", ((ralririx.src.MarkerFilter)trex.m_markerFilterList[0]).Search);
          Assert.False(((ralririx.src.Marker)trex.m_timeLine.MarkerList[1]).Show);
        }, txs);
      }
    }

    [Fact]
    public void SplitByCountIntoRecordingsWritesWavFilesThatAddUp()
    {
      using (TReXRunner runner = new TReXRunner())
      {
        string wav = runner.WriteWav("a.wav", 4, 8000);
        string txs = runner.WriteSession("s.txs", wav, 4, "a");
        string split = Path.Combine(runner.Dir, "split.txs");
        runner.Run(form =>
        {
          TReX.TReX trex = TReXRunner.Get<TReX.TReX>(form, "m_trex");
          // Splitting the 4 s recording by count gives two selections of 2000 ms each.
          TReXRunner.Call(form, "btnTimeSplitCount_Click", null, null);
          Assert.Equal(2, trex.m_timeLine.SplitList.Count);
          ralririx.src.Selection first = (ralririx.src.Selection)trex.m_timeLine.SplitList[0], second = (ralririx.src.Selection)trex.m_timeLine.SplitList[1];
          Assert.Equal(new[] { 0, 2000, 2000, 4000 }, new[] { first.Left, first.Right, second.Left, second.Right });
          // The marker panel is hidden in the demo (no licence), so the timeline gets no drawing
          // surface from layout; it gets one as on a visible panel, to raise the split events.
          TReXRunner.Call(trex.m_timeLine, "pnlWindow_Resize", null, EventArgs.Empty);
          // The split asks for a file name, and the queue gives it split.txs.
          runner.Files.Enqueue(split);
          TReXRunner.Call(form, "btnRecordingSplit_Click", null, null);
          Assert.Equal(PLAYER_STATE.SPLIT, State(form));
          // Splitting may take up to 10 s; the saved file may come up to 2 s later.
          WaitWhile(() => State(form) == PLAYER_STATE.SPLIT, 10000);
          WaitWhile(() => !File.Exists(split), 2000);
          Assert.Equal(2, Config(form).Session.RecordingList.Count);
          // A change in a split recording is a change of the session, so it gets saved.
          global::trex.Session session = Config(form).Session;
          session.Changed = false;
          ((global::trex.Recording)session.RecordingList[0]).MarkerList.Changed = true;
          Assert.True(session.Changed);
        }, txs);
        // 44 bytes of WAV header are taken from each part's length; the parts are named by
        // SplitFileName with indices 0 and 2.
        long part1 = new FileInfo(global::trex.Recording.SplitFileName(wav, 0)).Length - 44, part2 = new FileInfo(global::trex.Recording.SplitFileName(wav, 2)).Length - 44;
        Assert.True(part1 > 0 && part2 > 0);
        // The two parts together hold about 4 s of 16-bit audio at 8000 Hz, 64000 bytes, short by
        // at most 400.
        Assert.InRange(part1 + part2, 4 * 8000 * 2 - 400, 4 * 8000 * 2);
        Assert.InRange(new FileInfo(Path.Combine(runner.Dir, "split.mixdown.mp3")).Length - 44, 4 * 8000 * 2 - 400, 4 * 8000 * 2);
        Assert.Contains(runner.Dialogs, d => d.StartsWith("Split the current recording"));
      }
    }

    [Fact]
    public void AnAcceptedSettingsPageTakesEffectAndIsSaved()
    {
      using (TReXRunner runner = new TReXRunner())
      {
        string password = "x";
        runner.Handle = dialog =>
        {
          // The password box is filled with the current value of password, and false lets the
          // dialog then be answered with its accept button.
          if (dialog.Text == "Password")
          {
            foreach (Control c in dialog.Controls) if (c is TextBox && ((TextBox)c).UseSystemPasswordChar) c.Text = password;
            return false;
          }
          if (!(dialog is global::FlexGUI.FormFlexConfig)) return false;
          // the second row of the options page is "Export button"
          List<CheckBox> rows = new List<CheckBox>();
          CheckBoxes(dialog, rows);
          // Unchecking the second row turns the export button off once OK is clicked.
          rows[1].Checked = false;
          ((Button)dialog.Controls.Find("btnOK", true)[0]).PerformClick();
          return true;
        };
        runner.Run(form =>
        {
          // the pages are behind the password of the settings: a wrong one opens none
          TReXRunner.Get<TReX.TReX>(form, "m_trex").m_flexGUI.SetVariable("interfacePassword", "pw", false, false);
          Control button = TReXRunner.Get<Control>(form, "btnSessionExport");
          Assert.True(button.Visible);
          TReXRunner.Get<ToolStripMenuItem>(form, "optionsToolStripMenuItem").PerformClick();
          Assert.DoesNotContain(runner.Dialogs, d => d.StartsWith("T-ReX configuration - Options"));
          Assert.Contains(runner.Dialogs, d => d.StartsWith("Wrong password"));
          // No session was opened, so the state is IDLE.
          Assert.Equal(PLAYER_STATE.IDLE, State(form));
          password = "pw";
          TReXRunner.Get<ToolStripMenuItem>(form, "optionsToolStripMenuItem").PerformClick();
          Assert.False(button.Visible);
        });
        Assert.Contains(runner.Dialogs, d => d.StartsWith("T-ReX configuration - Options"));
        Assert.Contains("name=\"showExportButton\" value=\"false\"", File.ReadAllText(Path.Combine(runner.Dir, "trex-userconfig.xml")));
      }
    }

    [Fact]
    public void AHotkeyStartsPlaybackOnlyWithTheModifiersTheSettingsAsk()
    {
      using (TReXRunner runner = new TReXRunner())
      {
        string txs = runner.WriteSession("s.txs", runner.WriteWav("a.wav", 3, 8000), 3, "a");
        runner.Run(form =>
        {
          IMessageFilter hook = TReXRunner.Get<IMessageFilter>(form, "m_keyBoardHook");
          TReX.TReX trex = TReXRunner.Get<TReX.TReX>(form, "m_trex");
          // A key-down window message for F4 is built to pass to the keyboard hook.
          Message down = Message.Create(form.Handle, 0x100, (IntPtr)Keys.F4, IntPtr.Zero);
          trex.m_flexGUI.SetVariable("playbackKeyCtrlNeeded", "true", false, false);
          // The hook reads the modifier setting when the shortcut keys are set up, so they are set
          // up again after each change.
          TReXRunner.Call(form, "InitializeShortcutKeys");
          // With Ctrl required and not held, the hook lets the message pass (false) and playback
          // does not start.
          Assert.False(hook.PreFilterMessage(ref down));
          Assert.Equal(PLAYER_STATE.READY, State(form));
          trex.m_flexGUI.SetVariable("playbackKeyCtrlNeeded", "false", false, false);
          TReXRunner.Call(form, "InitializeShortcutKeys");
          // Without the Ctrl requirement the hook takes the message (true) and playback starts.
          Assert.True(hook.PreFilterMessage(ref down));
          Assert.Equal(PLAYER_STATE.PLAY, State(form));
          TReXRunner.Call(form, "btnPlayStop_Click", null, null);
        }, txs);
      }
    }

    [Fact]
    public void TheDemoStopsPlaybackAtItsMaximumWithANotice()
    {
      using (TReXRunner runner = new TReXRunner())
      {
        // A 302 s WAV at 1000 Hz keeps the file small while playback can go close to its end.
        string txs = runner.WriteSession("s.txs", runner.WriteWav("a.wav", 302, 1000), 0, "a");
        runner.Run(form =>
        {
          // Setting the offset to 299000 through the window's IOffsetControl moves playback near
          // its end, so the demo's limit is reached within the 5 s wait.
          TReXRunner.Call(form, "btnPlayStart_Click", null, null);
          ((trex.src.IOffsetControl)form).OffsetChanged(299000);
          WaitWhile(() => State(form) == PLAYER_STATE.PLAY, 5000);
          Assert.Equal(PLAYER_STATE.READY, State(form));
        }, txs);
        // Two licence notices are expected: one at start and one when the demo stops playback.
        Assert.Equal(2, runner.Dialogs.FindAll(d => d.StartsWith("License information: ")).Count);
      }
    }

    [Fact]
    public void PlaybackLoopsThroughTheSelection()
    {
      using (TReXRunner runner = new TReXRunner())
      {
        string txs = runner.WriteSession("s.txs", runner.WriteWav("a.wav", 4, 8000), 4, "a");
        runner.Run(form =>
        {
          TReX.TReX trex = TReXRunner.Get<TReX.TReX>(form, "m_trex");
          // as in the split test: the hidden timeline of the demo gets its drawing surface
          TReXRunner.Call(trex.m_timeLine, "pnlWindow_Resize", null, EventArgs.Empty);
          TReXRunner.Call(form, "btnTimeLineSelection_Click", null, null);
          Assert.Equal(ralririx.src.USER_MODE.SELECTION, trex.m_timeLine.UserMode);
          // The active selection runs from 1000 to 2000 ms.
          trex.m_timeLine.SelectionList.ActiveSelection.Left = 1000;
          trex.m_timeLine.SelectionList.ActiveSelection.Right = 2000;
          TReXRunner.Call(form, "btnPlayStart_Click", null, null);
          int highest = 0;
          // longer than the recording: without the loop it would end
          for (int i = 0; i < 55; i++) { TReXRunner.Pump(100); highest = Math.Max(highest, Offset(form)); }
          Assert.Equal(PLAYER_STATE.PLAY, State(form));
          // The highest offset seen must stay well below the 4000 ms end, which shows playback
          // went back into the selection.
          Assert.InRange(highest, 1900, 3900);
          TReXRunner.Call(form, "btnPlayStop_Click", null, null);
        }, txs);
      }
    }
  }
}
