using System.Collections;
using System.Xml.XPath;

namespace TReX
{
    /// <summary>
    /// A list of values from the central settings, e.g. the countries a marker can name.
    /// </summary>
    public class CentralList
    {
        public ArrayList DataList = new ArrayList();
    }

    /// <summary>
    /// Settings shared by all installations, read from trex_centralsettings.xml:
    /// &lt;trex&gt;&lt;countrylist&gt;&lt;country&gt;name&lt;/country&gt;…&lt;/countrylist&gt;&lt;/trex&gt;.
    /// CountryList stays null when the file has none.
    /// </summary>
    public class CentralSettings
    {
        public CentralList CountryList;

        public void Read(XPathNodeIterator iter)
        {
            XPathNodeIterator countries = iter.Current.Select("countrylist/country");
            while (countries.MoveNext())
            {
                if (CountryList == null)
                {
                    CountryList = new CentralList();
                }
                CountryList.DataList.Add(countries.Current.Value);
            }
        }
    }
}
