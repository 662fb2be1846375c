using System;
using System.Xml;
using System.Xml.XPath;

using System.Collections;
using System.Windows.Forms;
using System.Drawing.Design;



namespace ralririx.src
{
  /// <summary>
  /// A list of markers.
  /// </summary>
  public class MarkerList : SessionItemList, System.Collections.IComparer
  {
    /** Constants **/
    public string XPATH_MARKER = "marker";
    private ITimeLine m_iTimeLine;
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="iTimeLine"></param>
    public MarkerList(ITimeLine iTimeLine):base(iTimeLine)
    {
      m_iTimeLine = iTimeLine;
    }
    /// <summary>
    /// Add a marker
    /// </summary>
    public void AddMarker(Marker marker)
    {
      // when are we due? after the previous marker
      // but before the next
      try
      {
        int index = 0;
        // Walks until the first marker strictly later, so a marker with an equal DateTime goes
        // after existing ones.
        foreach (Marker m in this)
        {
          if (marker.DateTime < m.DateTime)
          {
            break;
          }
          index++;
        }
        // insert marker
        this.Insert(index, marker);
        marker.Parent = this;
        Changed = true;
      }
      catch (Exception ex)
      {
        m_iTimeLine.Error(ex);
      }
    }
    /// <summary>
    /// Add a marker
    /// </summary>
    public Marker Add(string type, string id, string name, string info, DateTime dateTime, TimeSpan timeOffset, bool fromSplit)
    {
      // depends on where the event took place
      try
      {
        int index = 0;
        foreach (Marker m in this)
        {
          // Normal adds stop at the first marker not later than the new one, which keeps the list
          // in descending DateTime order. Split adds stop at the first later marker, which gives
          // ascending order. Read re-sorts by time offset afterwards.
          if (((dateTime >= m.DateTime) && false == fromSplit)
            || ((dateTime < m.DateTime) && true == fromSplit))
          {
            break;
          }
          index++;
        }

        // add the marker
        Marker newMarker = new Marker(m_iTimeLine, type, id, name, info, dateTime, timeOffset, true);

        this.Insert(index, newMarker);
        newMarker.Parent = this;
        Changed = true;
        return newMarker;
      }
      catch (Exception ex)
      {
        m_iTimeLine.Error(ex);
      }
      return null;
    }
    /// <summary>
    /// Unselect all markers
    /// </summary>
    public void UnselectAll()
    {
      try
      {
        // unselect all markers
        foreach (Marker m in this)
        {
          m.Selected = false;
        }
      }
      catch (Exception ex)
      {
        m_iTimeLine.Error(ex);
      }
    }
    /// <summary>
    /// Select all markers inside the timespan
    /// </summary>
    public void Select(TimeSpan start, TimeSpan stop, int maximumSelected)
    {
      try
      {
        // select markers inside the timeSpan
        int selected = 0;
        foreach (Marker m in this)
        {
          // select overlapping markers
          if ((m.TimeOffset >= start) && (m.TimeOffset <= stop))
          {
            m.Selected = true;
            // count selected markers
            selected++;
            // of course we cannot select all markers at once to show it in the marker list
            if (selected >= maximumSelected)
            {
              return;
            }
          }
        }
      }
      catch (Exception ex)
      {
        m_iTimeLine.Error(ex);
      }
    }

    /// <summary>
    /// Apply the filter
    /// </summary>
    /// <param name="markerFilterList"></param>
    public void ActivateFilter(MarkerFilterList markerFilterList)
    {
      try
      {
        if (null == markerFilterList)
        {
          return;
        }

        // apply filter
        lock (this)
        {
          foreach (Marker m in this)
          {
            m.ActivateFilter(markerFilterList);
          }
        }
      }
      catch (Exception ex)
      {
        m_iTimeLine.Error(ex);
      }
    }
    /// <summary>
    /// Save all markers, go into the xmlTextWriter tw
    /// </summary>
    public void Save(XmlTextWriter tw)
    {
      try
      {
        foreach (Marker m in this)
        {
          // Each marker becomes its own element; Marker.Save only writes attributes, so the
          // element must be opened here.
          tw.WriteStartElement(XPATH_MARKER);
          m.Save(tw);
          tw.WriteEndElement();
          // Flushing after each marker means a later failure still leaves the earlier markers
          // written.
          tw.Flush();
        }
      }
      catch (Exception ex)
      {
        m_iTimeLine.Error(ex);
      }

    }
    /// <summary>
    /// Read from an iterator
    /// </summary>
    /// <param name="iter"></param>
    public virtual void Read(XPathNodeIterator iter)
    {
      try
      {
        XPathNodeIterator subIter = iter.Current.Select(XPATH_MARKER);
        while (subIter.MoveNext())
        {
          // Passing false for fromSplit inserts each marker as if it were a normal add; the sort
          // below fixes the final order anyway.
          Add(
            subIter.Current.GetAttribute(Marker.XPATH_TYPE, ""),
            subIter.Current.GetAttribute(Marker.XPATH_ID, ""),
            subIter.Current.GetAttribute(Marker.XPATH_NAME, ""),
            subIter.Current.GetAttribute(Marker.XPATH_INFO, ""),
            TimeLine.DeFormatTimeString(subIter.Current.GetAttribute(Marker.XPATH_TIME, "")),
            TimeLine.DeFormatSpanString(subIter.Current.GetAttribute(Marker.XPATH_TIME_OFFSET, "")),
            false);
        }
        // Whatever order Add produced, the loaded list ends up ordered by TimeOffset, then
        // DateTime.
        SortByTimeOffset();
      }
      catch (Exception ex)
      {
        m_iTimeLine.Error(ex);
      }
    }

    /// <summary>
    /// Sort the markers by time
    /// </summary>
    public void SortByTimeOffset()
    {
      try
      {
        // The list is its own comparer, see Compare.
        this.Sort(this);
      }
      catch (Exception ex)
      {
        m_iTimeLine.Error(ex);
      }
    }
    /// <summary>
    /// We sort the events of this list in the order after TimeOffset
    /// </summary>
    public int Compare(Object x, Object y)
    {
      // two markers
      Marker m1 = (Marker)x;
      Marker m2 = (Marker)y;

      // catch the "same reference" option
      if (m1 == m2)
      {
        return 0;
      }
      // we compare the TimeSpans first
      if (m1.TimeOffset > m2.TimeOffset)
      {
        return 1;
      }
      if (m1.TimeOffset < m2.TimeOffset)
      {
        return -1;
      }
      // if the timeoffsets are the same, look at the date
      if (m1.DateTime > m2.DateTime)
      {
        return 1;
      }
      if (m1.DateTime < m2.DateTime)
      {
        return -1;
      }
      // checked all timespans, they're equal.
      return 0;
    }
  }

  /// <summary>
  /// Pushbutton registration. A reference to a datetime object and a pushbutton to store in the list
  /// </summary>
  public class MarkerRegistration
  {
    private string m_name;
    private DateTime m_dateTime;

    /// <summary> The name of the pushbutton </summary>
    public string Name
    {
      set { m_name = value; }
      get { return m_name; }
    }
    /// <summary> A refence to the time when the button was pressed </summary>
    public DateTime DateTime
    {
      set { m_dateTime = value; }
      get { return m_dateTime; }
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public MarkerRegistration(string name, DateTime dateTime)
    {
      Name = name;	// push button/radio button nmae
      DateTime = dateTime;	// reference to the time when marker was pushed
    }
  };

  /// <summary> Base class for session items in this case markers </summary>
  public class SessionItem
  {
    protected ITimeLine m_iTimeLine;
    protected SessionItemList m_parent;
    protected string m_description;
    /// <summary> The parent object, if there is one. </summary>
    public SessionItemList Parent
    {
      set { m_parent = value; }
      get { return m_parent; }
    }

    public MarkerList MarkerList
    {
      set
      {
        try
        {
          m_markerList = value;
          if (null != m_markerList)
          {
            // A new marker list is attached to this item so changes to it reach this item's
            // parent.
            m_markerList.Parent = this;
          }
        }
        catch (Exception ex)
        {
          m_iTimeLine.Error(ex);
        }
      }
      get { return m_markerList; }
    }
    protected MarkerList m_markerList;	// the list

    /// <summary> The change state: if the changed member of the parent objects is true, TimeLine will save the session </summary>
    public virtual bool Changed
    {
      set
      {
        try
        {
          if (null != m_parent)
          {
            m_parent.Changed = value;
          }
        }
        catch (Exception ex)
        {
          m_iTimeLine.Error(ex);
        }
      }
      get
      {
        try
        {
          if (null != m_parent)
          {
            return m_parent.Changed;
          }
        }
        catch (Exception ex)
        {
          m_iTimeLine.Error(ex);
        }
        return false;
      }
    }



    /// <summary>
    /// Constructor -- constructs the item and its marker list.
    /// </summary>
    /// <param name="iTimeLine"></param>
    public SessionItem(ITimeLine iTimeLine)
    {
      // pointer to the interface
      m_iTimeLine = iTimeLine;
      try
      {
        m_parent = null;
        // create a list if markers.  
        m_markerList = new MarkerList(m_iTimeLine);
        // Every SessionItem, including each Marker, owns an empty marker list whose changes
        // forward to the item.
        m_markerList.Parent = this;
        // set changed member of parent item
        Changed = true;
      }
      catch (Exception ex)
      {
        m_iTimeLine.Error(ex);
      }
    }
  }

  /// <summary>
  /// A marker. Is a session item, and has a reference to the list it is stored in.
  /// </summary>
  public class Marker : SessionItem
  {
    public const string XPATH_TYPE = "type";
    public const string XPATH_ID = "id";
    public const string XPATH_NAME = "name";
    public const string XPATH_INFO = "info";
    public const string XPATH_TIME = "time";
    public const string XPATH_TIME_OFFSET = "timeoffset";

    private string m_type;
    private string m_id;
    private string m_name;
    private string m_defaultName;
    private string m_info;
    private DateTime m_dateTime;
    private TimeSpan m_timeOffset;
    private bool m_b_show;
    private bool m_b_selected;

    /// <summary> Type of the marker, video, audio, push, free are arbitrary</summary>
    public string Type
    {
      set { m_type = value; Changed = true; }
      get { return m_type; }
    }
    /// <summary> The ID of the marker, to send a text back to the device, the marker was created from</summary>
    public string ID
    {
      set { m_id = value; Changed = true; }
      get { return m_id; }
    }
    /// <summary> Name of the marker (pressed button name)</summary>
    public string Name
    {
      set { m_name = value; Changed = true; }
      get { return m_name; }
    }
    /// <summary> Default name of the marker (pressed button name)</summary>
    public string DefaultName
    {
      // Not flagged as a change, unlike the other fields; it keeps the name given at construction.
      set { m_defaultName = value; }
      get { return m_defaultName; }
    }
    /// <summary> Remarks and notes to output when the marker is printed/exported </summary>
    public string Info
    {
      set { m_info = value; Changed = true; }
      get { return m_info; }
    }
    /// <summary> Absolute date/time when the event took place </summary>
    public DateTime DateTime
    {
      set { m_dateTime = value; Changed = true; }
      get { return m_dateTime; }
    }
    /// <summary> Time, from the beginning of the recording, when the event took place (in seconds) </summary>
    public TimeSpan TimeOffset
    {
      set { m_timeOffset = value; Changed = true; }
      get { return m_timeOffset; }
    }
    /// <summary> Show the marker in the Marker view </summary>
    public bool Show
    {
      set { m_b_show = value; }
      get { return m_b_show; }
    }
    /// <summary> Only used for splitting. Caused by split selection </summary>
    public bool Selected
    {
      set { m_b_selected = value; }
      get { return m_b_selected; }
    }
    /// <summary> Set the DateTime </summary>
    public void SetDateTime(DateTime dateTime)
    {
      DateTime = dateTime;
    }
    /// <summary> Set the DateTime </summary>
    public void SetDateTime(int year, int month, int day, int hour, int minute, int second)
    {
      try
      {
        // Out-of-range components throw inside DateTime; the error is reported and the old value
        // kept.
        DateTime = new DateTime(year, month, day, hour, minute, second);
      }
      catch (Exception ex)
      {
        m_iTimeLine.Error(ex);
      }
    }
    /// <summary> Set the TimeSpan</summary>
    public void SetTimeOffset(int hours, int minutes, int seconds)
    {
      try
      {
        TimeOffset = new TimeSpan(hours, minutes, seconds);
      }
      catch (Exception ex)
      {
        m_iTimeLine.Error(ex);
      }
    }

    /// <summary> Default Constructor </summary>
    public Marker(ITimeLine iTimeLine)
      : base(iTimeLine)
    {
      try
      {
        Type = "unknown";
        ID = "unknown";
        Name = "unknown";
        Info = "";
        DateTime = DateTime.Now;
        TimeOffset = new TimeSpan();
        Show = true;
      }
      catch (Exception ex)
      {
        m_iTimeLine.Error(ex);
      }
    }

    /// <summary> Constructor </summary>
    public Marker(ITimeLine iTimeLine, string type, string id, string name, string info, DateTime dateTime, TimeSpan timeOffset, bool b_show)
      : base(iTimeLine)
    {
      try
      {
        Type = type;
        ID = id;
        Name = name;
        DefaultName = name;
        Info = info;
        DateTime = dateTime;
        TimeOffset = timeOffset;
        Show = b_show;
      }
      catch (Exception ex)
      {
        m_iTimeLine.Error(ex);
      }
    }

    /// <summary>
    /// Apply the filter
    /// </summary>
    /// <param name="markerFilterList"></param>
    public void ActivateFilter(MarkerFilterList markerFilterList)
    {
      try
      {
        if (null == markerFilterList)
        {
          return;
        }

        // Start from the list default; a matching filter below flips it. With ShowAll true,
        // filters hide matches; with ShowAll false, only matches are shown.
        Show = markerFilterList.ShowAll;	// show or hide?

        if ((null != markerFilterList) && (true == markerFilterList.Active))
        {
          bool equal = false;
          bool invert = false;

          MarkerFilter.FILTER_TYPE type;

          // check filters
          foreach (MarkerFilter mf in markerFilterList)
          {
            // get filter type
            type = mf.Type;
            // Reset per filter, because invert is reused across loop iterations.
            invert = false;

            // check if it's an empty check
            // if we pass a check, don't show the entry, unless it's an and check
            // inverted checks will hide if they pass
            if ((MarkerFilter.FILTER_TYPE.NOT_EMPTY == type) ||
              (MarkerFilter.FILTER_TYPE.DOESNT_EQUAL == type) ||
              (MarkerFilter.FILTER_TYPE.DOESNT_CONTAIN == type) ||
              (MarkerFilter.FILTER_TYPE.DOESNT_BEGIN_WITH == type) ||
              (MarkerFilter.FILTER_TYPE.DOESNT_END_WITH == type) ||
              (MarkerFilter.FILTER_TYPE.DOESNT_MATCH_REGULAR_EXPRESSION == type))
            {
              invert = true;
            }

            // look at the member
            string value;
            switch (mf.Field)
            {
              case MarkerFilter.FILTER_FIELD.MARKER_TYPE:
                value = Type;
                break;
              case MarkerFilter.FILTER_FIELD.MARKER_ID:
                value = ID;
                break;
              case MarkerFilter.FILTER_FIELD.MARKER_NAME:
              // Any unknown field is tested against Name.
              default:
                value = Name;
                break;
            }

            // check if the entry matches the marker filter 
            // if not, break immediately

            // enable regular expressions
            if (null != value)
            {
              if ((type == MarkerFilter.FILTER_TYPE.EQUALS) ||
                  (type == MarkerFilter.FILTER_TYPE.DOESNT_EQUAL))
              {
                // check if they are equal
                equal = value.Equals(mf.Search);
              }
              else
              {
                // make regular expression from the input
                string search;
                // An empty or null search matches any value, e.g. CONTAINS "" matches every
                // marker.
                if ((null == mf.Search) || ("" == mf.Search))
                {
                  // any string is good
                  search = @"(.)*";
                }
                else
                {
                  switch (type)
                  {
                    case MarkerFilter.FILTER_TYPE.MATCHES_REGULAR_EXPRESSION:
                    case MarkerFilter.FILTER_TYPE.DOESNT_MATCH_REGULAR_EXPRESSION:
                      // search for exact regular expression
                      search = mf.Search;
                      break;
                    case MarkerFilter.FILTER_TYPE.CONTAINS:
                    case MarkerFilter.FILTER_TYPE.DOESNT_CONTAIN:
                      // search for containment
                      search = @"(.)*" + mf.Search + "(.)*";
                      break;
                    case MarkerFilter.FILTER_TYPE.BEGINS_WITH:
                    case MarkerFilter.FILTER_TYPE.DOESNT_BEGIN_WITH:
                      // check it start with exact expression
                      search = mf.Search + @"(.)*";
                      break;
                    case MarkerFilter.FILTER_TYPE.ENDS_WITH:
                    case MarkerFilter.FILTER_TYPE.DOESNT_END_WITH:
                      // check it end with the exact expression
                      search = @"(.)*" + mf.Search;
                      break;
                    // catch deprecated types
                    default:
                      search = @"(.)*";
                      break;
                  }
                }
                // create a regular expression matcher
                System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(value, search);
                // Requiring the match to equal the whole value anchors the pattern, e.g.
                // BEGINS_WITH "ab" on "xab" finds "ab" but fails.
                equal = ((null != m) && (true == m.Success) && (m.Value == value));
              }

              // The first filter whose test passes (or fails, for inverted types) decides; later
              // filters are not checked.
              if ((true == equal && false == invert) || (false == equal && true == invert))
              {
                // Reverses the default visibility set above.
                Show = markerFilterList.ShowAll ? false : true;
                return;
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        m_iTimeLine.Error(ex);
      }
    }
    /// <summary>
    /// Save all markers, go into the xmlTextWriter tw
    /// </summary>
    public void Save(XmlTextWriter tw)
    {
      try
      {
        tw.WriteAttributeString(XPATH_TYPE, Type);
        tw.WriteAttributeString(XPATH_ID, ID);
        tw.WriteAttributeString(XPATH_NAME, Name);
        tw.WriteAttributeString(XPATH_INFO, Info);
        // The time strings use TimeLine's format pair so Read can parse them back with the
        // matching DeFormat methods.
        tw.WriteAttributeString(XPATH_TIME, TimeLine.FormatTimeString(DateTime));
        tw.WriteAttributeString(XPATH_TIME_OFFSET, TimeLine.FormatSpanString(TimeOffset));
      }
      catch (Exception ex)
      {
        m_iTimeLine.Error(ex);
      }
    }
  }  // class marker
}
