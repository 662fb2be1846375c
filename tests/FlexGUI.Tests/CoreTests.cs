using System;
using System.IO;
using System.Windows.Forms;
using FlexControl;
using Xunit;

namespace FlexGUI.Tests
{
  public class CoreTests
  {
    const string Clicker = @"<flexgui mainform='main'>
  <global>
    <variable name='count' value='1'/>
    <function name='inc'>
      <variable name='count' value='#[%[count]+1]'/>
      <property name='lbl' text='$[n={0},%[count]]'/>
    </function>
  </global>
  <gui>
    <form name='main' text='T' width='300' height='200'>
      <label name='lbl' text='none' x='1' y='1' width='100' height='20'/>
      <button name='btn' text='go' x='1' y='30' width='80' height='20'>
        <event name='click'><function name='inc'/></event>
      </button>
    </form>
  </gui>
</flexgui>";

    [Fact]
    public void ButtonClickRunsFunctionThatSetsVariableAndLabel()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        string count = null, text = null, formName = null;
        Assert.True(runner.Run(Clicker, (gui, main) =>
        {
          formName = main.FlexControl.Name;
          ((Button)gui.FindFlexControl("btn").Control).PerformClick();
          count = gui.GetReferenceValue(null, "count");
          text = gui.GetReferenceValue(null, "lbl.text");
        }));
        Assert.Equal("main", formName);
        Assert.Equal("2", count);
        Assert.Equal("n=2", text);
        Assert.Empty(runner.Messages);
      }
    }
  }
}
