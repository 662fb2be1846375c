/*
 * Tests the audio matrix plug-in as FlexGUI loads it, running a one-block graph that carries a
 * generated WAV input file through a level block to a WAV output file. The form keeps the
 * plug-in's offset, end-of-stream, buffer-empty and block level events in variables, and the tests
 * poll these with WaitFor while pumping Windows messages. The load button must be clicked first:
 * it initialises the engine, adds the block and both links, and opens the input and output files,
 * storing the result in 'loaded' and the input length in 'total'. Tests then run btn's actions or
 * call the plug-in object directly, and compare the written PCM with the input.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using FlexPlugIn;
using Xunit;

namespace FlexGUI.Tests
{
  /// <summary>
  /// The audio matrix plug-in (006) as FlexGUI loads it, on the stand-in engine, with WAV files the
  /// tests write.
  /// </summary>
  public class AudioMatrixTests
  {
    /// <summary>
    /// A mono 16-bit WAV file of the given length at 8000 Hz: a ramp of half full scale at most.
    /// </summary>
    static byte[] WriteWav(string path, int ms)
    {
      // 8000 Hz is 8 frames per millisecond, so 800 ms gives 6400 frames and 12800 data bytes.
      int frames = 8 * ms;
      MemoryStream data = new MemoryStream();
      BinaryWriter pcm = new BinaryWriter(data);
      // Each sample is (i mod 160) * 100, a ramp from 0 to 15900 that restarts every 160 frames,
      // about half of 32767 at most.
      for (int i = 0; i < frames; i++) pcm.Write((short)((i % 160) * 100));
      MemoryStream file = new MemoryStream();
      BinaryWriter w = new BinaryWriter(file);
      // A 44-byte RIFF header: the RIFF size is 36 plus the data length, then a 16-byte fmt chunk
      // with format 1, one channel, 8000 Hz, 16000 bytes per second, block align 2 and 16 bits.
      w.Write("RIFF".ToCharArray()); w.Write(36 + (int)data.Length); w.Write("WAVEfmt ".ToCharArray());
      w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
      w.Write("data".ToCharArray()); w.Write((int)data.Length); w.Write(data.ToArray());
      File.WriteAllBytes(path, file.ToArray());
      // Returns only the PCM bytes, which is what Pcm reads back from an output file.
      return data.ToArray();
    }

    static byte[] Pcm(string path)
    {
      byte[] bytes = File.ReadAllBytes(path);
      // The int at offset 40 is the data chunk size, which must equal the bytes after the 44-byte
      // header; Pcm reads files with this header layout only.
      Assert.Equal(BitConverter.ToInt32(bytes, 40), bytes.Length - 44);
      byte[] pcm = new byte[bytes.Length - 44];
      Array.Copy(bytes, 44, pcm, 0, pcm.Length);
      return pcm;
    }

    /// <summary>
    /// A form with the plug-in "am", its events kept in variables, a button "load" that builds a
    /// matrix (file input 1 through level block 1 to file output 2, out.wav) and a button "btn".
    /// </summary>
    static string Xml(string dir, string wav, string actions) => @"<flexgui mainform='main'>
  <global>
    <plugin type='audiomatrix'><dll>" + typeof(FlexPlugInAudioMatrix).Assembly.Location + @"</dll><class>FlexPlugInAudioMatrix</class></plugin>
    <variable name='dir' value='" + dir + @"'/>
    <variable name='offsets' value=''/>
    <variable name='offset' value='0'/>
    <variable name='empty' value=''/>
    <variable name='levels' value=''/>
  </global>
  <gui><form name='main'>
    <plugin type='audiomatrix' name='am'>
      <event name='input.offset'><variable name='offset' value='%[value]'/><variable name='offsets' value='%[offsets] %[value]'/></event>
      <event name='input.EOS'><variable name='eos' value='%[value]'/></event>
      <event name='input.bufempty'><variable name='empty' value='%[value]'/></event>
      <event name='block.s'><variable name='levels' value='%[levels] %[id]:%[value]'/></event>
    </plugin>
    <button name='load'><event name='click'>
      <action name='am.Init' slots='32' sampleRate='8000' sampleFormat='4' sampleCount='80' apfPriority='1'/>
      <action name='am.ApfBlockInterfaceAdd' id='1' dllName='blocks.dll' fGetInterface='apf_ac_leveldetect_01_getInterface'/>
      <action name='am.ApfDeSerializeConfiguration' configuration='[blockadd,1,1]'/>
      <action name='am.ApfBlockLinkAddWithBuffer' id='1' fromBlockID='0' fromBlockOut='0' toBlockID='1' toBlockIn='0' channels='1'/>
      <action name='am.ApfBlockLinkAddWithBuffer' id='2' fromBlockID='1' fromBlockOut='0' toBlockID='0' toBlockIn='0' channels='1'/>
      <action name='am.IODeSerializeConfiguration' configuration='[inputadd idinput=1 idlink=1 type=file channels=1 filename=""" + wav + @""" /][outputadd idoutput=2 idlink=2 type=file filename=""%[dir]/out.wav""/]' return='loaded'/>
      <action name='am.IOGetParamInt' id='1' paramName='totaltime' return='total'/>
    </event></button>
    <button name='btn'><event name='click'>" + actions + @"</event></button>
  </form></gui></flexgui>";

    static void Click(FlexGUI gui, string button) => gui.FindFlexControl(button).HandleEvent(null, "click", null, "", true);

    static string Value(FlexGUI gui, string name) => gui.GetReferenceValue(null, name);

    static void WaitFor(Func<bool> condition)
    {
      Stopwatch watch = Stopwatch.StartNew();
      // Pumps messages so the plug-in's events reach the variables, gives up after 5 seconds, then
      // fails if the condition still does not hold.
      while (!condition() && watch.ElapsedMilliseconds < 5000) { Application.DoEvents(); Thread.Sleep(5); }
      Assert.True(condition());
    }

    static void Pump(int ms)
    {
      Stopwatch watch = Stopwatch.StartNew();
      // Pumps for a fixed time with no condition, to show that nothing changes meanwhile.
      while (watch.ElapsedMilliseconds < ms) { Application.DoEvents(); Thread.Sleep(5); }
    }

    /// <summary>
    /// Reaches the plug-in object behind the control 'am', so tests can call Pause, Start, Stop and
    /// the parameter methods directly.
    /// </summary>
    static FlexPlugInAudioMatrix Plugin(FlexGUI gui) => (FlexPlugInAudioMatrix)gui.PlugInControlList.Find("am").FlexPlugInHandler.FlexPlugIn;

    [Fact]
    public void PlaysWithDurationRisingOffsetsPauseLevelsAndEndOfStream()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        string wav = Path.Combine(runner.Dir, "in.wav");
        byte[] pcm = WriteWav(wav, 800);
        FlexGUI gui = runner.Load(Xml(runner.Dir, wav, "<action name='am.Start'/>"));
        Click(gui, "load");
        Assert.Equal("true", Value(gui, "loaded").ToLower());
        // totaltime of input 1 is its length in milliseconds, 800 for the 800 ms file.
        Assert.Equal("800", Value(gui, "total"));
        Click(gui, "btn");
        WaitFor(() => int.Parse(Value(gui, "offset")) >= 200);
        // Pauses once the clock passes 200 ms; the offset read directly must then stay put through
        // 300 ms of pumping, and the last event value can't be past it.
        Plugin(gui).Pause(true);
        int held = Plugin(gui).IOGetParamInt(1, "offset");
        Pump(300);
        Assert.Equal(held, Plugin(gui).IOGetParamInt(1, "offset"));
        Assert.True(int.Parse(Value(gui, "offset")) <= held);
        Plugin(gui).Pause(false);
        // bufempty is raised after EOS on the engine's thread
        WaitFor(() => Value(gui, "empty") == "ZALROREN_TRUE");
        Plugin(gui).Stop();
        Assert.Equal("ZALROREN_TRUE", Value(gui, "eos"));
        string[] offsets = Value(gui, "offsets").Trim().Split(' ');
        // Offset events must rise strictly and end at 800, the full length.
        for (int i = 1; i < offsets.Length; i++) Assert.True(int.Parse(offsets[i]) > int.Parse(offsets[i - 1]), Value(gui, "offsets"));
        Assert.Equal("800", offsets[offsets.Length - 1]);
        // Block 1 must have reported the value 48 at least once among its s events.
        Assert.Contains("1:48", Value(gui, "levels").Split(' '));
        // The output equals the input sample for sample, so the pause lost or repeated nothing.
        Assert.Equal(pcm, Pcm(Path.Combine(runner.Dir, "out.wav")));
        Assert.Empty(runner.Messages);
        gui.Dispose();
      }
    }

    [Fact]
    public void SeekByNewOffsetMovesTheClockAndBufferEventsCanBeSwitchedOff()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        string wav = Path.Combine(runner.Dir, "in.wav");
        WriteWav(wav, 3000);
        // btn sets newoffset of input 1 to 2600, a seek inside the 3000 ms file.
        FlexGUI gui = runner.Load(Xml(runner.Dir, wav, "<action name='am.IODeSerializeConfiguration' configuration='[inputparamset idinput=1 name=newoffset value=2600/]'/>"));
        Click(gui, "load");
        // Buffer-empty events are switched off, with id -1, before Start, so 'empty' must stay
        // blank even after end of stream.
        Plugin(gui).IOEnableBufferEvent(-1, "bufempty", false);
        Plugin(gui).Start();
        WaitFor(() => int.Parse(Value(gui, "offset")) > 0);
        Plugin(gui).Pause(true);
        int paused = Plugin(gui).IOGetParamInt(1, "offset");
        // The seek runs while paused, so the offset read back is exactly 2600.
        Click(gui, "btn");
        Assert.Equal(2600, Plugin(gui).IOGetParamInt(1, "offset"));
        Plugin(gui).Pause(false);
        WaitFor(() => Value(gui, "eos") == "ZALROREN_TRUE");
        Plugin(gui).Stop();
        string[] offsets = Value(gui, "offsets").Trim().Split(' ');
        // before the seek up to the pause, after it from 2600 to the end
        Assert.All(offsets, o => Assert.True(int.Parse(o) <= paused || int.Parse(o) >= 2600, Value(gui, "offsets")));
        Assert.Equal("3000", offsets[offsets.Length - 1]);
        GuiRunner.Pump();
        // One more pump lets any late event through; 'empty' must still hold its initial blank
        // value.
        Assert.Equal("", Value(gui, "empty"));
        gui.Dispose();
      }
    }

    [Fact]
    public void NewFileNameStartsTheNextFileAndThePartsHoldTheWholeInput()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        string wav = Path.Combine(runner.Dir, "in.wav");
        byte[] pcm = WriteWav(wav, 800);
        // btn sets newfilename on output 2, so writing goes on in part2.wav from that point.
        FlexGUI gui = runner.Load(Xml(runner.Dir, wav, "<action name='am.IODeSerializeConfiguration' configuration='[outputparamset idoutput=2 name=newfilename value=\"%[dir]/part2.wav\"/]'/>"));
        Click(gui, "load");
        Plugin(gui).Start();
        WaitFor(() => int.Parse(Value(gui, "offset")) >= 300);
        // paused, so that the next file starts before the end of the input
        Plugin(gui).Pause(true);
        Click(gui, "btn");
        Plugin(gui).Pause(false);
        WaitFor(() => Value(gui, "eos") == "ZALROREN_TRUE");
        Plugin(gui).Stop();
        byte[] first = Pcm(Path.Combine(runner.Dir, "out.wav"));
        byte[] second = Pcm(Path.Combine(runner.Dir, "part2.wav"));
        // At 16 bytes per millisecond the first part holds at least the 300 ms reached before the
        // switch, and the two parts joined equal the input.
        Assert.True(first.Length >= 300 * 16 && second.Length > 0);
        byte[] both = new byte[first.Length + second.Length];
        first.CopyTo(both, 0);
        second.CopyTo(both, first.Length);
        Assert.Equal(pcm, both);
        gui.Dispose();
      }
    }

    [Fact]
    public void ParametersAndConfigurationTextGoOutAndComeBack()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        string wav = Path.Combine(runner.Dir, "in.wav");
        WriteWav(wav, 100);
        // Traced: ampTarget set to '2 1 80' reads back for '2 1' as 80, mode set through
        // configuration text reads back as uniform, and offsetrefresh set to 500 reads back as
        // 500; both configurations are then written to files.
        FlexGUI gui = runner.Load(Xml(runner.Dir, wav, @"
          <action name='am.ApfBlockSetParam' id='1' paramName='ampTarget' paramValue='2 1 80'/>
          <action name='am.ApfBlockGetParam' id='1' paramName='ampTarget 2 1' return='target'/>
          <action name='am.ApfDeSerializeConfiguration' configuration='[blockparamset,1,mode,uniform][blockprocessmodeset,1,1]'/>
          <action name='am.ApfBlockGetParam' id='1' paramName='mode' return='mode'/>
          <action name='am.IODeSerializeConfiguration' configuration='[inputparamset idinput=1 name=offsetrefresh value=500/]'/>
          <action name='am.IOGetParamInt' id='1' paramName='offsetrefresh' return='refresh'/>
          <action name='am.ApfSerializeToFile' fileName='%[dir]/apf.cfg'/>
          <action name='am.IOSerializeToFile' fileName='%[dir]/io.cfg'/>"));
        Click(gui, "load");
        Click(gui, "btn");
        Assert.Equal("80", Value(gui, "target"));
        Assert.Equal("uniform", Value(gui, "mode"));
        Assert.Equal("500", Value(gui, "refresh"));

        FlexPlugInAudioMatrix am = Plugin(gui);
        // After resetting both configurations the block parameter is empty, so the values checked
        // next can only come from the files.
        Assert.True(am.ResetConfiguration(true, true));
        Assert.Equal("", am.ApfBlockGetParam(1, "mode"));
        Assert.True(am.ApfDeSerializeConfiguration(File.ReadAllText(Path.Combine(runner.Dir, "apf.cfg"))));
        Assert.True(am.IODeSerializeConfiguration(File.ReadAllText(Path.Combine(runner.Dir, "io.cfg"))));
        Assert.Equal("uniform", am.ApfBlockGetParam(1, "mode"));
        Assert.Equal(500, am.IOGetParamInt(1, "offsetrefresh"));
        // totaltime 100 shows that the reloaded IO configuration reopened the 100 ms input file.
        Assert.Equal(100, am.IOGetParamInt(1, "totaltime"));
        Assert.Empty(runner.Messages);
        gui.Dispose();
      }
    }

    [Fact]
    public void DeviceListIsWrittenAndReadBack()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        // There is no load click here: the device list is written from a fresh plug-in, and
        // 'none.wav' is never opened.
        FlexGUI gui = runner.Load(Xml(runner.Dir, "none.wav", "<action name='am.IODevicesSerializeToFile' fileName='%[dir]/devices.xml'/>"));
        Click(gui, "btn");
        IODeviceList devices = Plugin(gui).IODevicesDeSerializeFromFile(Path.Combine(runner.Dir, "devices.xml"));
        // Each device is formatted as an @-separated line, and the silent device of
        // AudioMatrixWrap is among them.
        Assert.Contains("AudioMatrixWrap@silent@0@2", devices.FormatLineList(false));
        string device, line;
        int driver, channels;
        Assert.True(devices.DeFormatLine(false, "AudioMatrixWrap@silent", out device, out line, out driver, out channels));
        // Reading a file that does not exist returns null rather than throwing.
        Assert.Null(Plugin(gui).IODevicesDeSerializeFromFile(Path.Combine(runner.Dir, "absent.xml")));
        gui.Dispose();
      }
    }

    [Fact]
    public void MissingFileUnknownBlockTypeAndLinkWithoutBufferAreReported()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        // The input file is never written, block type 9 is not a known type, and link 7 has no
        // buffer, so each call must return false and report its own deserialization error.
        FlexGUI gui = runner.Load(Xml(runner.Dir, Path.Combine(runner.Dir, "missing.wav"), @"
          <action name='am.ApfDeSerializeConfiguration' configuration='[blockadd,5,9]' return='block'/>
          <action name='am.ApfDeSerializeConfiguration' configuration='[linkadd,7,1,0,0,0,7]' return='link'/>"));
        Click(gui, "load");
        Click(gui, "btn");
        GuiRunner.Pump();
        Assert.Equal("false", Value(gui, "loaded").ToLower());
        Assert.Equal("false", Value(gui, "block").ToLower());
        Assert.Equal("false", Value(gui, "link").ToLower());
        Assert.Contains(runner.Messages, m => m.Contains("Error in IO deserialization") && m.Contains("missing.wav"));
        Assert.Contains(runner.Messages, m => m.Contains("Error in APF deserialization ([blockadd,5,9])"));
        Assert.Contains(runner.Messages, m => m.Contains("Error in APF deserialization ([linkadd,7,1,0,0,0,7])"));
        gui.Dispose();
      }
    }
  }
}
