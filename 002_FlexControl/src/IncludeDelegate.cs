/*
 * Callback type taken by IFlexControl.ProcessIncludes, called with an XML iterator.
 */
using System.Xml.XPath;


namespace FlexControl
{
	public delegate void IncludeDelegate(XPathNodeIterator iter);
}
