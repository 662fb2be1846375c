/*
 * Loads FlexGUI documents whose buttons drive plug-in actions and whose plug-in events write
 * variables, then checks those variables and what the far side logs or reads. The confidea cases
 * talk to a ConferenceUnit process over TCP on its port. The tms2500cpu case writes frames into,
 * and reads them back from, the other end of a PtyPair. Until, Var, Click, Button and s_dll come
 * from the static import of ConferenceTests. Each test disposes the gui inside its using blocks,
 * so this happens before the unit and the runner are disposed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static FlexGUI.Tests.ConferenceTests;

namespace FlexGUI.Tests
{
  public class ConfideaTests
  {
    [Fact]
    public void ConfideaConnectsSetsValuesReadsThemBackAndRaisesTheUnitsEvents()
    {
      using (ConferenceUnit unit = new ConferenceUnit("ConfideaUnit.exe"))
      using (GuiRunner runner = new GuiRunner())
      {
        // Sets the serial number and hardware versions the unit will report, and waits until the
        // unit logs that it took them. The systeminfo event after connecting can then carry 77 H1
        // H2.
        unit.Send("set_ssi ser=77 rh1=H1 rh2=H2");
        Assert.True(Until(() => unit.Logged("out set_ssi ser=77 rh1=H1 rh2=H2")));
        // Both plug-ins use this same unit port, so the second one can see what the first one set.
        string config = "127.0.0.1:" + unit.Port;
        FlexGUI gui = runner.Load(@"<flexgui mainform='main'>
  <global><plugin type='confidea'><dll>" + s_dll + @"</dll><class>FlexPlugInTmsConfidea</class></plugin></global>
  <gui><form name='main'>
    <plugin type='confidea' name='conf'>
      <event name='connected'><variable name='link' value='up'/></event>
      <event name='systeminfo'><variable name='sys' value='%[SysSerialNmbr] %[SysRfHardware1Version] %[SysRfHardware2Version]'/></event>
      <event name='micon'><variable name='on' value='%[Micro]'/></event>
      <event name='votingpanelkey'><variable name='key' value='%[Panel]/%[Key]'/></event>
    </plugin>
    <plugin type='confidea' name='conf2'>
      <event name='connected'><variable name='link2' value='up'/></event>
      <event name='limitergain'><variable name='gain2' value='%[Number]'/></event>
    </plugin>" +
          Button("start", "<action name='conf.Start' config='" + config + "'/><action name='conf.Type' return='type'/>") +
          Button("set", "<property name='conf' VolumeFloor='20' LimiterGain='15' GainReduction='-3'/><action name='conf.SwitchMicrophone' id='0' micro='4' b_on='true'/>") +
          Button("start2", "<action name='conf2.Start' config='" + config + "'/>") + @"
  </form></gui></flexgui>");
        Click(gui, "start");
        Assert.True(Until(() => Var(gui, "link") == "up"));
        Assert.True(Until(() => Var(gui, "sys") == "77 H1 H2"));
        // On connecting, the plug-in sends pro_brf sta=1 int=5 to the unit, and the unit logs it
        // as received.
        Assert.True(Until(() => unit.Logged("in pro_brf sta=1 int=5")));
        Assert.Equal("confidea", Var(gui, "type"));

        // The unit gets the values as they are kept, within their limits.
        Click(gui, "set");
        // The kept values are limited before sending: VolumeFloor 20 arrives as fvl=12,
        // LimiterGain 15 as mgn=9 and GainReduction -3 as mgr=0.
        Assert.True(Until(() => unit.Logged("in set_fvl fvl=12") && unit.Logged("in set_mgn mgn=9") && unit.Logged("in set_mgr mgr=0")));
        // SwitchMicrophone sends its micro value 4 as id, and mst=1 for b_on true; its id 0 does
        // not appear on the line.
        Assert.True(Until(() => unit.Logged("in fnc_mst id=4 mst=1")));
        // Another plug-in reads them from the unit when it connects.
        Click(gui, "start2");
        Assert.True(Until(() => Var(gui, "link2") == "up"));
        // The second plug-in gets gain 9 through its limitergain event and VolumeFloor 12 through
        // its property, both as set through the first plug-in.
        Assert.True(Until(() => Var(gui, "gain2") == "9" && Var(gui, "conf2.VolumeFloor") == "12"));

        // Unit events reach the first plug-in's handlers: evt_mst id=3 gives Micro 3, and evt_vbp
        // id=2 vot=4 gives Panel 2 and Key 4.
        unit.Send("evt_mst id=3 mst=1");
        Assert.True(Until(() => Var(gui, "on") == "3"));
        unit.Send("evt_vbp id=2 vot=4");
        Assert.True(Until(() => Var(gui, "key") == "2/4"));
        gui.Dispose();
      }
    }

    [Fact]
    public void ConfideaReportsTheLinkLostWhenTheUnitEndsAndTheTransportErrorsThatFollow()
    {
      using (ConferenceUnit unit = new ConferenceUnit("ConfideaUnit.exe"))
      using (GuiRunner runner = new GuiRunner())
      {
        FlexGUI gui = runner.Load(@"<flexgui mainform='main'>
  <global><plugin type='confidea'><dll>" + s_dll + @"</dll><class>FlexPlugInTmsConfidea</class></plugin></global>
  <gui><form name='main'>
    <plugin type='confidea' name='conf'>
      <event name='connected'><variable name='link' value='up'/></event>
      <event name='disconnected'><variable name='link' value='down'/></event>
    </plugin>" + Button("start", "<action name='conf.Start' config='127.0.0.1:" + unit.Port + "'/>") + @"
  </form></gui></flexgui>");
        Click(gui, "start");
        Assert.True(Until(() => Var(gui, "link") == "up"));
        // Ends the unit while the plug-in is still connected, which must raise the disconnected
        // event.
        unit.Dispose();
        Assert.True(Until(() => Var(gui, "link") == "down"));
        // The plug-in goes on trying to reconnect, and the host hears why it can't: each try reports
        // the refused connection, then that it is not connected, and waits 3 s. The plug-in is
        // disposed in that pause, so no message box of its thread is left open.
        Assert.True(Until(() => runner.Messages.Exists(m => m.StartsWith("Control 'conf': Error in TCCP [") && m.Contains("refused"))));
        Assert.True(Until(() => runner.Messages.Exists(m => m.Contains("Not connected"))));
        // A condition that never holds makes this wait run to its limit of 200, so the reconnect
        // loop reaches its pause before the gui is disposed.
        Until(() => false, 200);
        gui.Dispose();
      }
    }

    /// <summary>A message of the 2500 unit as it travels on the line: '%', the message, its sum as 4 hex digits, CR.</summary>
    static string Frame(string message)
    {
      // Example: for 1X12 the codes 49+88+49+50 add up to 236, so the frame is %1X1200EC followed
      // by CR.
      int sum = 0;
      foreach (char c in message) sum += c;
      // Only the low 16 bits of the sum are kept, so even a long message gets exactly four
      // uppercase hex digits.
      return "%" + message + (sum & 0xFFFF).ToString("X4") + "\r";
    }

    [Fact]
    public void Tms2500CpuOverASerialLineConnectsOnDataSendsFramedCommandsAndEndsTheLinkAfterSilence()
    {
      using (PtyPair pty = new PtyPair())
      using (GuiRunner runner = new GuiRunner())
      {
        FlexGUI gui = runner.Load(@"<flexgui mainform='main'>
  <global><plugin type='tms2500cpu'><dll>" + s_dll + @"</dll><class>FlexPlugInTms2500CPU</class></plugin></global>
  <gui><form name='main'>
    <plugin type='tms2500cpu' name='cpu'>
      <event name='connected'><variable name='link' value='up'/></event>
      <event name='disconnected'><variable name='link' value='down'/></event>
      <event name='micon'><variable name='on' value='%[Micro] %[Name]'/></event>
      <event name='votingagendaitem'><variable name='item' value='%[ItemNumber] %[ItemName]'/></event>
    </plugin>" +
          Button("start", "<action name='cpu.Start' config='" + pty.PortA + "'/>") +
          Button("send", "<property name='cpu' VolumeFloor='20'/><action name='cpu.ToggleMicrophone' id='5' micro='5' b_overruleRequest='true'/>") + @"
  </form></gui></flexgui>");
        Click(gui, "start");
        // Start opens the port but reports no link until the first message arrives.
        Assert.Equal("", Var(gui, "link"));
        pty.Write(Frame("1L0012:Smith"));
        // The frame 1L0012:Smith raises micon with Micro 12 and Name Smith, without the leading
        // zeros.
        Assert.True(Until(() => Var(gui, "link") == "up" && Var(gui, "on") == "12 Smith"));
        pty.Write(Frame("1(3#0#Budget#1#2#3"));
        // Of the #-separated fields of 1(3#0#Budget#1#2#3, the first and third become ItemNumber 3
        // and ItemName Budget.
        Assert.True(Until(() => Var(gui, "item") == "3 Budget"));

        Click(gui, "send");
        string expected = Frame("1X12") + Frame("1T0005");
        // Reading exactly the expected length checks that both frames arrive in this order with
        // nothing between them. VolumeFloor 20 goes out limited to 1X12, and micro 5 of
        // ToggleMicrophone goes out padded to four digits as 1T0005.
        Assert.Equal(expected, pty.Read(expected.Length));

        // A few seconds without a message from the unit end the link.
        Assert.True(Until(() => Var(gui, "link") == "down", 15000));
        gui.Dispose();
      }
    }
  }
}
