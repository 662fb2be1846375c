/*
 * Tests the libraries on their own, without a GUI. FlexXML reads from XPath nodes, FlexArg
 * converts text to typed values and back, FlexPlugInBase formats request strings, and MarkerList
 * saves to and reads from XML. Inputs are built in memory, and Select turns an XML string into an
 * iterator on its first match.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using FlexInterop;
using FlexPlugIn;
using ralririx.src;
using Xunit;

namespace FlexGUI.Tests
{
  public class LibraryTests
  {
    /// <summary>
    /// Fails the test at once if xpath matches nothing, so the helpers never get an iterator that
    /// is not on a node.
    /// </summary>
    static XPathNodeIterator Select(string xml, string xpath)
    {
      XPathNodeIterator iter = new XPathDocument(new StringReader(xml)).CreateNavigator().Select(xpath);
      Assert.True(iter.MoveNext());
      return iter;
    }

    [Fact]
    public void FlexXmlReadsValuesAndAttributes()
    {
      XPathNodeIterator iter = Select("<r n='7' b='true' s='x'><i>12</i><f>1.5</f><t>text</t><bad>z</bad></r>", "/r");
      Assert.Equal(12, FlexXML.FlexXML.GetInt(iter, "i", 0));
      // Text that does not parse as int gives the default, 3. The same text read as bool throws
      // FormatException instead.
      Assert.Equal(3, FlexXML.FlexXML.GetInt(iter, "bad", 3));
      Assert.Equal("text", FlexXML.FlexXML.GetString(iter, "t", null));
      Assert.Equal("def", FlexXML.FlexXML.GetString(iter, "missing", "def"));
      Assert.Equal(7, FlexXML.FlexXML.GetAttributeInt(iter, "n", 0));
      Assert.True(FlexXML.FlexXML.GetAttributeBool(iter, "b", false));
      Assert.Equal("x", FlexXML.FlexXML.GetAttributeString(iter, "s", null));
      Assert.Throws<FormatException>(() => FlexXML.FlexXML.GetBool(iter, "bad", false));
    }

    [Fact]
    public void FlexArgConvertsTextToTypeAndBack()
    {
      CultureInfo ci = CultureInfo.InvariantCulture;
      Assert.Equal(-5, FlexArg.ResolveType("-5", typeof(int), ci));
      Assert.Equal(5u, FlexArg.ResolveType("5", typeof(uint), ci));
      Assert.Equal(1L << 40, FlexArg.ResolveType("1099511627776", typeof(long), ci));
      Assert.Equal(2.5, FlexArg.ResolveType("2.5", typeof(double), ci));
      Assert.Equal((byte)255, FlexArg.ResolveType("255", typeof(byte), ci));
      Assert.Equal(true, FlexArg.ResolveType("true", typeof(bool), ci));
      // Only the exact "true" reads as true. "True" gives false, not null.
      Assert.Equal(false, FlexArg.ResolveType("True", typeof(bool), ci));
      // Out of range gives null: 256 is above byte's maximum of 255. A type with no conversion,
      // here DateTime, also gives null.
      Assert.Null(FlexArg.ResolveType("256", typeof(byte), ci));
      Assert.Null(FlexArg.ResolveType("1", typeof(DateTime), ci));
      Assert.Equal("true", FlexArg.EnsolveType(true, typeof(bool), ci));
      Assert.Equal("42", FlexArg.EnsolveType(42, typeof(int), ci));
      Assert.Null(FlexArg.EnsolveType(null, typeof(string), ci));
    }

    [Fact]
    public void RequestFormatRoundTripsAndRejectsMalformed()
    {
      FlexArgList args = new FlexArgList();
      // The values need framing: a space, escaped quote and backslash characters, and an "=" that
      // must not be taken for the name separator.
      args.Add("a", "one two");
      args.Add("b", "it\\'s \\\\ here");
      args.Add("c", "x=y");
      string request = FlexPlugInBase.RequestFormat("cmd", args);
      FlexArgList back;
      Assert.Equal("cmd", FlexPlugInBase.RequestDeFormat(request, out back));
      Assert.Equal(3, back.Count);
      Assert.Equal("x=y", back.GetArg("c").Value);
      Assert.Equal("one two", back.GetArg("a").Value);
      Assert.Equal("it\\'s \\\\ here", back.GetArg("b").Value);
      // A value without the framing that RequestFormat writes is rejected with null rather than
      // read in part.
      Assert.Null(FlexPlugInBase.RequestDeFormat("cmd a=unframed", out back));
    }

    /// <summary>
    /// Turns any error that MarkerList reports into an exception, so a failure while saving or
    /// reading fails the test.
    /// </summary>
    class TimeLineErrors : ITimeLine
    {
      public void Error(Exception exc) { throw exc; }
      public void Error(string err, string info) { throw new Exception(err + info); }
    }

    [Fact]
    public void MarkerListSavedToXmlAndReadBack()
    {
      ITimeLine tl = new TimeLineErrors();
      MarkerList list = new MarkerList(tl);
      list.Add("t1", "1", "first", "info one", new DateTime(1, 1, 1, 9, 5, 7), TimeSpan.FromSeconds(20), false);
      list.Add("t2", "2", "second", "", new DateTime(1, 1, 1, 10, 0, 0), TimeSpan.FromSeconds(5), false);
      StringWriter sw = new StringWriter();
      XmlTextWriter tw = new XmlTextWriter(sw);
      tw.WriteStartElement("markers");
      list.Save(tw);
      tw.WriteEndElement();
      tw.Flush();

      MarkerList read = new MarkerList(tl);
      read.Read(Select(sw.ToString(), "/markers"));
      Assert.Equal(2, read.Count);
      Marker m0 = (Marker)read[0], m1 = (Marker)read[1];
      // The markers were added as t1 (20 s offset) then t2 (5 s), but read back the 5 s one comes
      // first, so insertion order is not kept.
      Assert.Equal("second", m0.Name);
      Assert.Equal(TimeSpan.FromSeconds(5), m0.TimeOffset);
      Assert.Equal("first", m1.Name);
      Assert.Equal("info one", m1.Info);
      Assert.Equal("t1", m1.Type);
      Assert.Equal(new DateTime(1, 1, 1, 9, 5, 7), m1.DateTime);
    }
  }
}
