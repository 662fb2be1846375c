/*
 * Callback type taken by IFlexControl.ProcessStaticForLoops, called with an XML iterator.
 */
using System.Xml.XPath;


namespace FlexControl
{
	public delegate void StaticForLoopDelegate(XPathNodeIterator iter);
}
