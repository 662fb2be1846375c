/*
 * Tests for the dongle and security plug-ins loaded by FlexGUI from one dll next to the test
 * assembly. Xml registers both types, starts the variables answer and values, and places one
 * dongle and one security plug-in named 'des' on the form. The dongle's events write into those
 * variables, so a test checks both the action's return value and the events it raised.
 */
using System.IO;
using FlexInterop;
using Xunit;

namespace FlexGUI.Tests
{
  /// <summary>
  /// The dongle and security plug-ins (012) as FlexGUI loads them, over the native stand-ins in bin/.
  /// </summary>
  public class SecurityTests
  {
    /// <summary>
    /// Both plug-in types are classes in this one dll.
    /// </summary>
    static readonly string Dll = Path.Combine(Path.GetDirectoryName(typeof(SecurityTests).Assembly.Location), "FlexPlugInSecurity.dll");

    /// <summary>
    /// KeyIsProgrammed puts its answer in brackets, so an empty answer shows as "[]". Each valueout
    /// event appends one bracketed value to values.
    /// </summary>
    const string Body = @"
      <plugin type='dongle' name='dongle'>
        <event name='KeyIsProgrammed'><variable name='answer' value='[%[keyisprogrammed]]'/></event>
        <event name='valueout'><variable name='values' value='%[values][%[value]]'/></event>
      </plugin>
      <plugin type='security' name='des'/>";

    /// <summary>
    /// The variables start as 'none' and empty, so a changed answer and every appended value can be
    /// seen.
    /// </summary>
    static string Xml() => "<flexgui mainform='main'><global>"
      + "<plugin type='dongle'><dll>" + Dll + "</dll><class>FlexPlugInZalrorenDongle</class></plugin>"
      + "<plugin type='security'><dll>" + Dll + "</dll><class>FlexPlugInSecurity</class></plugin>"
      + "<variable name='answer' value='none'/><variable name='values' value=''/>"
      + "</global><gui><form name='main'>" + Body + "</form></gui></flexgui>";

    /// <summary>
    /// args alternates names and values and must have an even count.
    /// </summary>
    static string Call(FlexGUI gui, string action, params string[] args)
    {
      FlexArgList list = new FlexArgList();
      for (int i = 0; i < args.Length; i += 2) list.Add(args[i], args[i + 1]);
      return gui.Execute(action, list);
    }

    [Fact]
    public void DongleWithoutAKeyIsNotProgrammedAndGivesNoValuesOfItsRegisterMap()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        FlexGUI gui = runner.Load(Xml());
        // With no key, the action returns "false", and its event gives an empty answer, which
        // replaces 'none' with "[]".
        Assert.Equal("false", Call(gui, "dongle.KeyIsProgrammed"));
        Assert.Equal("[]", gui.GetReferenceValue(null, "answer"));

        string map = Path.Combine(runner.Dir, "registers.txt");
        // Two tab-separated register lines of four fields, named slaves and basicvoting.
        File.WriteAllText(map, "16\t0\t1\tslaves\n52\t0\t0\tbasicvoting\n");
        Call(gui, "dongle.ReadConfigurationFile", "fileName", map);
        // A register of the map is looked up in the key (valueout, empty as the key is missing);
        // a name that is not in the map is not.
        Assert.Equal("", Call(gui, "dongle.GetValue", "registerName", "slaves"));
        Assert.Equal("", Call(gui, "dongle.GetValue", "registerName", "nothere"));
        // With no key the ushort lookup gives "-1" and the bool lookup "false".
        Assert.Equal("-1", Call(gui, "dongle.GetValueUShort", "register", "slaves"));
        Assert.Equal("false", Call(gui, "dongle.GetValueBool", "register", "basicvoting"));
        // Trace: GetValue slaves, GetValueUShort slaves and GetValueBool basicvoting each raise
        // one empty valueout, and the unmapped name raises none, so "[][][]".
        Assert.Equal("[][][]", gui.GetReferenceValue(null, "values"));
        Assert.Empty(runner.Messages);
        gui.Dispose();
      }
    }

    [Fact]
    public void TripleDesDecryptsWhatItEncryptedWithTheSameKeysOnly()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        FlexGUI gui = runner.Load(Xml());
        // The text is longer than one 8-byte block, so padding and more than one block are
        // covered.
        string text = "A secret message, longer than one block";
        // The result is read from the plug-in's DesOutput property, not from the action's return
        // value.
        Call(gui, "des.DesEncrypt", "keyOne", "first key", "keyTwo", "second", "input", text);
        string cipher = gui.GetReferenceValue(null, "des.DesOutput");
        // The cipher is upper-case hex in whole groups of 16 characters, that is, whole 8-byte
        // blocks.
        Assert.Matches("^([0-9A-F]{16})+$", cipher);
        Assert.DoesNotContain("secret", cipher);

        Call(gui, "des.DesDecrypt", "keyOne", "first key", "keyTwo", "second", "input", cipher);
        Assert.Equal(text, gui.GetReferenceValue(null, "des.DesOutput"));
        // Only the second key differs, and the decrypted text must not match.
        Call(gui, "des.DesDecrypt", "keyOne", "first key", "keyTwo", "other", "input", cipher);
        Assert.NotEqual(text, gui.GetReferenceValue(null, "des.DesOutput"));
        Assert.Empty(runner.Messages);
        gui.Dispose();
      }
    }
  }
}
