/*
 * Reads typed values out of XML through an XPath iterator and falls back to a caller-supplied
 * default, and builds small XML element strings. The element readers select the first node
 * matching xPath below the iterator's current node, while the attribute readers treat xPath as a
 * plain attribute name in the empty namespace. Parse failures are handled unevenly: the boolean
 * readers and GetAttributeInt rethrow, GetInt and GetFloat return the default, and GetString
 * swallows every exception. No state is shared, so the static members can be called in any order.
 */
using System;
using System.Xml.XPath;
using System.Globalization;
using System.Text.RegularExpressions;

namespace FlexXML
{
    public class FlexXML
    {
        /// <summary>
        /// Returns b_def when iter is null or nothing matches; otherwise Boolean.Parse accepts only
        /// "true" or "false" in any case, so text such as "1" throws.
        /// </summary>
        public static bool GetBool(XPathNodeIterator iter, string xPath, bool b_def)
        {
            try
            {
                if (iter != null)
                {
                    // The expression is evaluated relative to the iterator's current node, and
                    // only the first match is read.
                    XPathNodeIterator iter2 = iter.Current.Select(xPath);
                    if (iter2.MoveNext())
                    {
                        return Boolean.Parse(iter2.Current.Value);
                    }
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
            return b_def;
        }
        /// <summary>
        /// Text that is not an integer, or is out of range, gives def; for example "12abc" and
        /// "3000000000" both return def.
        /// </summary>
        public static int GetInt(XPathNodeIterator iter, string xPath, int def)
        {
            try
            {
                int val = def;
                if (iter != null)
                {
                    XPathNodeIterator iter2 = iter.Current.Select(xPath);
                    if (iter2.MoveNext())
                    {
                        if (!Int32.TryParse(iter2.Current.Value, out val))
                        {
                            // TryParse leaves val at 0 on failure, so def must be restored here.
                            val = def;
                        }
                    }
                }
                return val;
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Exponents and thousands separators are accepted, so "1,234.5" gives 1234.5 and "1e3"
        /// gives 1000.
        /// </summary>
        public static float GetFloat(XPathNodeIterator iter, string xPath, float def)
        {
            try
            {
                float val = def;
                if (iter != null)
                {
                    XPathNodeIterator iter2 = iter.Current.Select(xPath);
                    if (iter2.MoveNext())
                    {
                        // Parsing uses the invariant culture, so the decimal separator is a dot
                        // whatever the machine's settings.
                        if (!float.TryParse(iter2.Current.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val))
                        {
                            val = def;
                        }
                    }
                }
                return val;
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// An invalid XPath or any other exception yields def, but a matched empty element returns
        /// "" rather than def.
        /// </summary>
        public static string GetString(XPathNodeIterator iter, string xPath, string def)
        {
            try
            {
                if (iter != null)
                {
                    XPathNodeIterator iter2 = iter.Current.Select(xPath);
                    if (iter2.MoveNext())
                    {
                        return iter2.Current.Value;
                    }
                }
            }
            catch
            {
            }
            return def;
        }

        public static bool GetAttributeBool(XPathNodeIterator iter, string xPath, bool b_def)
        {
            try
            {
                if (iter != null)
                {
                    // GetAttribute returns an empty string for a missing attribute, so a missing
                    // attribute and an empty one both fall through to the default.
                    string strAtt = iter.Current.GetAttribute(xPath, "");
                    if (strAtt != null && strAtt != "")
                    {
                        return Boolean.Parse(strAtt);
                    }
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
            return b_def;
        }

        /// <summary>
        /// Unlike GetInt, Int32.Parse throws on text such as "abc" or on overflow instead of
        /// returning def.
        /// </summary>
        public static int GetAttributeInt(XPathNodeIterator iter, string xPath, int def)
        {
            try
            {
                if (iter != null)
                {
                    string strAtt = iter.Current.GetAttribute(xPath, "");
                    if (strAtt != null && strAtt != "")
                    {
                        return  Int32.Parse(strAtt);
                    }
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
            return def;
        }

        public static string GetAttributeString(XPathNodeIterator iter, string xPath, string def)
        {
            try
            {
                if (iter != null)
                {
                    string strAtt = iter.Current.GetAttribute(xPath, "");
                    if (strAtt != null && strAtt != "")
                    {
                        return strAtt;                        
                    }
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
            return def;
        }

        /// <summary>
        /// Works on a clone so the caller's navigator keeps its position; counts the preceding
        /// siblings, so a first child gives 0.
        /// </summary>
        public static int IndexInParent(System.Xml.XPath.XPathNavigator nav)
        {
            nav = nav.Clone();
            int indexInParent = 0;

            while (nav.MoveToPrevious())            
            {
                ++indexInParent;
            }
            return indexInParent;
        }

        private string GetAttributeValue(string search, string element)
        {
            try
            {
                // Matches the name at the start or after spaces, then spaces around '=', then a
                // double-quoted value. For example, search `a x="1"` with element "x" yields "1".
                string ms_lookBehindRegex = @"( +|^)" + element + @" *= *""(?<value>[^""]*)""";
                Match match = Regex.Match(search, ms_lookBehindRegex);
                if (match != null && match.Success)
                {
                    return match.Groups["value"].Value;
                }
            }
            catch (System.Exception )
            {
                // Returns null when no match is found, and also when building or running the
                // pattern throws.
                return null;
            }
            return null;
        }

        public static string CreateElement(string element)
        {
            // Names and values in these builders are concatenated exactly as given.
            return "<" + element + "/>";
        }

        public static string CreateElement(string element, string attribute, string attributeValue)
        {
            return "<" + element + " " + attribute + "=\"" + attributeValue + "\"/>";
        }
    
        /// <summary>
        /// A null content gives a self-closing tag; otherwise, for example,
        /// ("a","x","1","y","2","hi") gives &lt;a x="1" y="2"&gt;hi&lt;/a&gt;.
        /// </summary>
        public static string CreateElement(string element, string attribute1, string attributeValue1, string attribute2, string attributeValue2, string content)
        {
            if (content == null)
            {
                return "<" + element + " " + attribute1 + "=\"" + attributeValue1 + "\" " + attribute2 + "=\"" + attributeValue2 + "\"/>";
            }
            else
            {
                return "<" + element + " " + attribute1 + "=\"" + attributeValue1 + "\" " + attribute2 + "=\"" + attributeValue2 + "\">" + content + "</" + element + ">";
            }
        }

    }
}
