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
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "trex-test-" + Guid.NewGuid().ToString("N"));
    public readonly List<string> Dialogs = new List<string>();
    /// <summary>The answer to a dialog by its caption; null takes its first button.</summary>
    public Func<string, DialogResult?> Answer = caption => null;
    readonly Timer m_timer = new Timer();
    readonly string m_cwd = Environment.CurrentDirectory;

    public TReXRunner()
    {
      Directory.CreateDirectory(Dir);
      Environment.CurrentDirectory = Dir;
      m_timer.Interval = 20;
      m_timer.Tick += delegate { AnswerDialogs(); };
      m_timer.Start();
    }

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
      List<Form> forms = new List<Form>();
      foreach (Form form in Application.OpenForms) forms.Add(form);
      foreach (Form form in forms)
      {
        if (!form.Modal || form is FrmTReXPlay || !form.Visible) continue;
        Dialogs.Add(form.Text + ": " + Texts(form));
        DialogResult? answer = Answer(form.Text);
        if (answer.HasValue) form.DialogResult = answer.Value;
        else if (form.AcceptButton != null) form.AcceptButton.PerformClick();
        else form.Close();
      }
    }

    public static T Get<T>(object o, string field)
    {
      return (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(o);
    }

    public static object Call(object o, string method, params object[] args)
    {
      return o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
    }

    /// <summary>
    /// Opens the window with args, runs script once it is shown, then closes it (Exit asks first).
    /// </summary>
    public void Run(Action<FrmTReXPlay> script, params string[] args)
    {
      FrmTReXPlay form = new FrmTReXPlay(args);
      Timer start = new Timer();
      start.Interval = 50;
      start.Tick += delegate
      {
        start.Stop();
        try { script(form); }
        finally { form.Close(); }
      };
      form.Shown += delegate { start.Start(); };
      form.ShowDialog();
      start.Dispose();
      form.Dispose();
    }

    public static void Pump(int ms)
    {
      DateTime end = DateTime.Now.AddMilliseconds(ms);
      while (DateTime.Now < end) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
    }

    public void Dispose()
    {
      m_timer.Dispose();
      Environment.CurrentDirectory = m_cwd;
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
          Assert.Equal(new[] { "File", "Markers", "Setup", "Help" }, new[] { menu.Items[0].Text.Trim(), menu.Items[1].Text, menu.Items[2].Text, menu.Items[3].Text });
          Assert.False(TReXRunner.Get<ToolStripMenuItem>(form, "markerToolStripMenuItem").Enabled);
          Assert.False(TReXRunner.Get<Panel>(form, "pnlMarkers").Visible);
          Assert.True(TReXRunner.Get<ToolStripMenuItem>(form, "browseLicenseToolStripMenuItem").Available);
          TReX.TReX trex = TReXRunner.Get<TReX.TReX>(form, "m_trex");
          string licence = Path.Combine(runner.Dir, "trex.lic");
          File.WriteAllText(licence, "licensed=true");
          Assert.False(trex.LicenseApplication.UseLicenseFile(licence, false));
          Assert.True(trex.LicenseApplication.DemoTranscription);
          // the shipped settings: the window colour, the volume wheel
          Assert.Equal(Color.FromArgb(unchecked((int)0xFF1E1E1E)), form.BackColor);
          Assert.Equal(80, TReXRunner.Get<Control>(form, "wheVolume").GetType().GetProperty("Value").GetValue(TReXRunner.Get<Control>(form, "wheVolume")));
        });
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
        runner.Run(form => ((trex.src.AudioControl)TReXRunner.Get<Control>(form, "wheVolume")).Value = 33);
        Assert.Contains("name=\"playbackStereoOutVolume\" value=\"33\"", File.ReadAllText(Path.Combine(runner.Dir, "trex-userconfig.xml")));
        int volume = 0;
        runner.Run(form => volume = ((trex.src.AudioControl)TReXRunner.Get<Control>(form, "wheVolume")).Value);
        Assert.Equal(33, volume);
        // an exit that is not confirmed keeps the window and saves nothing
        File.Delete(Path.Combine(runner.Dir, "trex-userconfig.xml"));
        runner.Answer = caption => caption == "Exit T-ReX ?" ? DialogResult.No : (DialogResult?)null;
        runner.Run(form =>
        {
          form.Close();
          Assert.True(form.Visible);
          runner.Answer = caption => null;
        });
        Assert.True(File.Exists(Path.Combine(runner.Dir, "trex-userconfig.xml")));
      }
    }
  }
}
