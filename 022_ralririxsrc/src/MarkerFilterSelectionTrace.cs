/*
 * Holds the rules and lists for filtering markers, saving the filter list to XML and reading it
 * back, and keeping integer selection ranges. It also has a trace control that collects coloured
 * text lines from any thread in a queue. A worker thread empties that queue into a RichTextBox,
 * using Invoke to run on the box's thread. AppendText and the worker share the queue under a lock,
 * and a manual-reset event signals new entries. Entries queued before Start stay in the queue and
 * are shown once Start runs the worker.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Collections;

namespace ralririx.src
{
  /// <summary>
  /// One filter rule: which marker field to test, how to test it and the search text. All three are
  /// fixed when the filter is made and are read by Marker.ActivateFilter.
  /// </summary>
  public class MarkerFilter
  {
    private ITimeLine m_iTimeLine;

    /// <summary>
    /// Filter files store these names and the FILTER_TYPE names as text and read them back with
    /// Enum.Parse. Renaming a member makes older files fail to load, but reordering members does
    /// not.
    /// </summary>
    public enum FILTER_FIELD
    {
      MARKER_NAME,
      MARKER_TYPE,
      MARKER_ID
    };

    /* invert tests, so e.g. not_empty tests not(empty)... */
    public enum FILTER_TYPE
    {
      EMPTY,
      NOT_EMPTY,
      EQUALS,
      DOESNT_EQUAL,
      CONTAINS,
      DOESNT_CONTAIN,
      BEGINS_WITH,
      DOESNT_BEGIN_WITH,
      ENDS_WITH,
      DOESNT_END_WITH,
      MATCHES_REGULAR_EXPRESSION,
      DOESNT_MATCH_REGULAR_EXPRESSION
    };

    // constructor
    public MarkerFilter(ITimeLine iTimeLine, FILTER_FIELD field, FILTER_TYPE type, string search)
    {
      m_iTimeLine = iTimeLine;
      try
      {
        m_field = field;
        m_type = type;
        m_search = search;
      }
      catch (Exception ex)
      {
        m_iTimeLine.Error(ex);
      }
    }

    private FILTER_FIELD m_field;
    private FILTER_TYPE m_type;
    private string m_search;

    public FILTER_FIELD Field
    {
      get { return m_field; }
    }
    public FILTER_TYPE Type
    {
      get { return m_type; }
    }
    public string Search
    {
      get { return m_search; }
    }
  }

  /// <summary>
  /// Filters keep the order they were added in, because Marker.ActivateFilter stops at the first
  /// filter that, after inversion, passes. At that point it flips Show away from ShowAll.
  /// </summary>
  public class MarkerFilterList : System.Collections.ArrayList
  {
    /// <summary>
    /// File layout: a filterlist root with showall and active attributes, holding filter elements
    /// with field, type and search child elements.
    /// </summary>
    public const string XPATH_FILTERLIST = "filterlist";
    public const string XPATH_SHOWALL = "showall";
    public const string XPATH_ACTIVE = "active";
    public const string XPATH_FILTER = "filter";
    public const string XPATH_FIELD = "field";
    public const string XPATH_TYPE = "type";
    public const string XPATH_SEARCH = "search";

    private ITimeLine m_iTimeLine;

    private bool m_b_showAll;
    private bool m_b_active;

    public bool ShowAll
    {
      get { return m_b_showAll; }
      set { m_b_showAll = value; }
    }
    public bool Active
    {
      get { return m_b_active; }
      set { m_b_active = value; }
    }

    /// <summary>
    /// ShowAll starts true and Active starts false. With these defaults, Marker.ActivateFilter only
    /// sets every marker's Show to true.
    /// </summary>
    public MarkerFilterList(ITimeLine iTimeLine)
    {
      m_iTimeLine = iTimeLine;
      m_b_showAll = true;
    }
    /// <summary>
    /// Returns the new index from ArrayList.Add, or 0 after the error has been reported.
    /// </summary>
    public int Add(MarkerFilter.FILTER_FIELD field, MarkerFilter.FILTER_TYPE type, string search)
    {
      try
      {
        MarkerFilter mf = new MarkerFilter(m_iTimeLine, field, type, search);
        return base.Add(mf);
      }
      catch(Exception ex)
      {
        m_iTimeLine.Error(ex);
      }
      return 0;
    }

    /// <summary>
    /// Writes UTF-16 XML and creates the target directory first if it is missing. Returns true once
    /// the writer is closed, or false after reporting an error.
    /// </summary>
    public bool Save(string fileName)
    {
      try
      {
        FileInfo fi = new FileInfo(fileName);
        string directory = fi.DirectoryName;
        if (false == Directory.Exists(directory))
          Directory.CreateDirectory(directory);
        XmlTextWriter tw = new XmlTextWriter(fileName, System.Text.Encoding.Unicode);
        tw.Formatting = Formatting.Indented;
        tw.WriteStartDocument();
        tw.WriteStartElement(XPATH_FILTERLIST);
        // Writes the exact lowercase text "false", which is the only value Read treats as false.
        tw.WriteAttributeString(XPATH_SHOWALL, true == ShowAll ? "true" : "false");
        tw.WriteAttributeString(XPATH_ACTIVE, true == Active ? "true" : "false");
        // - save individual filters
        foreach (MarkerFilter mf in this)
        {
          tw.WriteStartElement(XPATH_FILTER);
          // The ToString name, for example MARKER_NAME, is the form Enum.Parse in Read expects.
          tw.WriteElementString(XPATH_FIELD, mf.Field.ToString());
          tw.WriteElementString(XPATH_TYPE, mf.Type.ToString());
          tw.WriteElementString(XPATH_SEARCH, mf.Search);
          tw.WriteEndElement();
        }
        tw.WriteEndElement();
        tw.Close();
        return true;
      }
      catch (Exception ex)
      {
        m_iTimeLine.Error(ex);
      }

      return false;
    }
    /// <summary>
    /// Returns the string value of the first node that matches xPath relative to iter.Current. If
    /// iter is null, nothing matches or any exception occurs, it returns def.
    /// </summary>
    private static string GetString(XPathNodeIterator iter, string xPath, string def)
    {
      try
      {
        if (null != iter)
        {
          XPathNodeIterator res = iter.Current.Select(xPath);
          if (res.MoveNext())
          {
            return res.Current.Value;
          }
        }
      }
      catch
      {
      }
      return def;
    }

    /// <summary>
    /// The list is cleared first, so a missing or failing file leaves it empty. ShowAll and Active
    /// keep their earlier values when the file does not exist.
    /// </summary>
    public bool Read(string fileName)
    {
      try
      {
        // Clear old entries
        Clear();

        XPathDocument document;
        XPathNavigator navigator;
        XPathNodeIterator nodeIterator = null;

        if (true == File.Exists(fileName))
        {
          // generate subobjects and pass data
          XmlReaderSettings settings = new XmlReaderSettings();
          // The reader neither processes a DTD nor resolves external resources while the document
          // loads.
          settings.DtdProcessing = DtdProcessing.Ignore;
          settings.XmlResolver = null;
          using (XmlReader reader = XmlReader.Create(fileName, settings))
          {
            document = new XPathDocument(reader);
          }
          navigator = document.CreateNavigator();

          // read list
          nodeIterator = navigator.Select(XPATH_FILTERLIST);

          // Only the first filterlist element is read. If the root has another name, the method
          // returns true with an empty list.
          if (true == nodeIterator.MoveNext())
          {
            // get settings
            string attr = nodeIterator.Current.GetAttribute(XPATH_SHOWALL, "");
            // Any value but exactly "false" counts as true, including a missing attribute. For
            // example, showall="False" gives ShowAll true.
            ShowAll = ("false" == attr) ? false : true;
            attr = nodeIterator.Current.GetAttribute(XPATH_ACTIVE, "");
            Active = ("false" == attr) ? false : true;

            // - for each filter, get node and add element
            XPathNodeIterator subIter = nodeIterator.Current.Select(XPATH_FILTER);
            while (subIter.MoveNext())
            {
              // A missing field or type element makes GetString return null, and Enum.Parse then
              // throws. A name that does not match exactly (the parse is case-sensitive) also
              // throws. Either way the outer catch reports it and returns false, and filters read
              // before that point stay in the list.
              Add((MarkerFilter.FILTER_FIELD)Enum.Parse(typeof(MarkerFilter.FILTER_FIELD), GetString(subIter, XPATH_FIELD, null)),
                (MarkerFilter.FILTER_TYPE)Enum.Parse(typeof(MarkerFilter.FILTER_TYPE), GetString(subIter, XPATH_TYPE, null)),
                GetString(subIter, XPATH_SEARCH, null));
            }

          }
          return true;

        }// if file exists
        return false;
      }
      catch (Exception ex)
      {
        m_iTimeLine.Error(ex);
      }
      return false;
    } // end load

  }

  /// <summary>
  /// A pair of integers plus an Entered flag. Nothing here enforces that Left is at most Right.
  /// </summary>
  public class Selection
  {
    private ITimeLine m_iTimeLine;

    public Selection(ITimeLine iTimeLine, int left, int right)
    {
      m_iTimeLine = iTimeLine;
      try
      {
        m_left = left;
        m_right = right;
        m_b_entered = false;
      }
      catch (Exception ex)
      {
        m_iTimeLine.Error(ex);
      }
    }

    private int m_left;
    private int m_right;
    private bool m_b_entered;

    public int Left
    {
      get
      {
        return m_left;
      }
      set
      {
        m_left = value;
      }
    }
    public int Right
    {
      get
      {
        return m_right;
      }
      set
      {
        m_right = value;
      }
    }

    public bool Entered
    {
      get
      {
        return m_b_entered;
      }
      set
      {
        m_b_entered = value;
      }
    }
  }

  /// <summary>
  /// ActiveSelection is a separate reference: Add does not set it, and nothing requires it to be an
  /// element of the list.
  /// </summary>
  public class SelectionList : System.Collections.ArrayList
  {
    private ITimeLine m_iTimeLine;

    private Selection m_activeSelection;

    public Selection ActiveSelection
    {
      get
      {
        return m_activeSelection;
      }
      set
      {
        m_activeSelection = value;
      }
    }
    public SelectionList(ITimeLine iTimeLine)
    {
      m_iTimeLine = iTimeLine;
      m_activeSelection = null;
    }
    /// <summary>
    /// Creates and appends a Selection and returns it, or returns null after reporting an error.
    /// </summary>
    public Selection Add(int left, int right)
    {
      try
      {
        Selection item = new Selection(m_iTimeLine, left, right);
        base.Add(item);
        return item;
      }
      catch(Exception ex)
      {
        m_iTimeLine.Error(ex);
      }
      return null;
    }

  }
  /// <summary>
  /// Holds Selection objects the same way as SelectionList, without an active selection.
  /// </summary>
  public class SplitList : System.Collections.ArrayList
  {
    private ITimeLine m_iTimeLine;

    public SplitList(ITimeLine iTimeLine)
    {
      m_iTimeLine = iTimeLine;
    }
    public Selection Add(int left, int right)
    {
      try
      {
        Selection item = new Selection(m_iTimeLine, left, right);
        base.Add(item);
        return item;
      }
      catch (Exception ex)
      {
        m_iTimeLine.Error(ex);
      }
      return null;
    }
  }

  // provides a thread to safely address the RichTextBox
  public class TraceControl
  {
    private Thread m_traceThread;
    /// <summary>
    /// AppendText sets this event and the worker resets it before draining. An entry queued while
    /// the worker drains is therefore picked up by the inner loop or by the next wait.
    /// </summary>
    private ManualResetEvent m_traceNew;

    private bool m_b_active;
    private RichTextBox m_textBox;
    private Queue m_queue;
    /// <summary>
    /// When true, new lines go at the end of the box; when false, the newest line goes first.
    /// </summary>
    private bool m_b_top2Bottom;
    /// <summary>
    /// Upper limit on queued entries, checked in AppendText. The Queue constructor argument only
    /// sets its starting size.
    /// </summary>
    private int m_capacity;
    /// <summary>
    /// Holds the marshalling delegate only while Invoke runs.
    /// </summary>
    private EventHandler m_eventHandler;

    /// <summary>
    /// Does not start the worker; call Start before queued text is shown.
    /// </summary>
    public TraceControl(RichTextBox textBox, int capacity)
    {
      try
      {
        m_queue = new Queue(capacity);
        m_textBox = textBox;
        m_traceNew = new ManualResetEvent(false);

        m_b_active = false;
        m_b_top2Bottom = true;
        m_capacity = capacity;
        m_eventHandler = null;
      }
      catch (Exception ex)
      {
        throw (ex);
      }
    }
    /// <summary>
    /// Does nothing while already active. The thread is created with default settings, so it is a
    /// foreground thread and ends only after Stop clears the flag.
    /// </summary>
    public void Start()
    {
      try
      {
        if (true == m_b_active)
        {
          return;
        }
        m_b_active = true;
        m_traceThread = new Thread(this.ThreadTrace);
        m_traceThread.Start();
      }
      catch (Exception ex)
      {
        throw (ex);
      }
    }
    /// <summary>
    /// The worker sees the cleared flag within its 500 ms wait. Entries still in the queue stay
    /// there.
    /// </summary>
    public void Stop()
    {
      m_b_active = false;
      Clear();
      m_traceThread = null;
    }
    public void Clear()
    {
      try
      {
        // Off the box's own thread, Clear calls itself again through Invoke so that the box is
        // changed only on its own thread.
        if (true == m_textBox.InvokeRequired)
        {
          m_textBox.Invoke(new EventHandler(delegate(object sender, EventArgs e) { Clear(); }));
        }
        else
        {
          m_textBox.Clear();
        }
      }
      catch (Exception ex)
      {
        throw (ex);
      }
    }
    /// <summary> Print trace to the RichTextBox </summary>
    private void SafeAppendText(TraceText trace)
    {
      try
      {
        // Entries are dropped once Stop has cleared the flag.
        if ((false == m_b_active) ||
          (null == trace))
        {
          return;
        }

        if (false == m_textBox.IsDisposed)
        {
          // Calls itself again on the box's thread. Invoke blocks the worker until the text has
          // been added.
          if (true == m_textBox.InvokeRequired)
          {
            m_eventHandler = new EventHandler(delegate(object sender, EventArgs e) { SafeAppendText(trace); });
            m_textBox.Invoke(m_eventHandler);
            m_eventHandler = null;
          }
          else
          {
            // we want to fetch the current time
            DateTime dt = DateTime.Now;

            // we start with "time: " and set up formatted trace
            string text = dt.Hour.ToString() + ":" + dt.Minute.ToString() + ":" + dt.Second.ToString() + " ";

            // this will get a module name - module or function to get a better idea of what's going on.
            if (null != trace.Module)
            {
              // The module name and a tab are added only when a module is given.
              text += trace.Module + "\t";
            }

            // and then the debugging text
            text += trace.Text + "\n";

            // and the length of the string
            int textLength = text.Length;

            // change colour back and forth
            m_textBox.SelectionBackColor = trace.BackColor;
            // The colours are set on the selection, the empty caret position, so the text added
            // next uses them.
            m_textBox.SelectionColor = trace.ForeColor;

            // if the buffer will overflow
            if (m_textBox.TextLength + textLength > m_textBox.MaxLength)
            {
              // When the new text would pass MaxLength, the first third of the characters are
              // dropped. For example, with MaxLength 30000 the first 10000 characters go, then the
              // text and "\r\n" are added.
              if (true == m_b_top2Bottom)
              {
                // clear the first few lines
                m_textBox.Text = m_textBox.Text.Substring(m_textBox.MaxLength / 3) + text + "\r\n";
              }
              else
              {
                // Newest first: the new text comes before what is left after the first third is
                // dropped.
                m_textBox.Text = text + "\r\n" + m_textBox.Text.Substring(m_textBox.MaxLength / 3);
              }
            }
            // if not just append
            else
            {
              if (true == m_b_top2Bottom)
              {
                m_textBox.AppendText(text);
              }
              else
              {
                m_textBox.Text = text + "\r\n" + m_textBox.Text;
              }
            }
          } // else
        }	// if (false == m_textBox.IsDisposed)
      }
      catch (Exception ex)
      {
        throw (ex);
      }
    }

    /// <summary>Thread Run</summary>
    public void ThreadTrace()
    {
      try
      {
        while (true == m_b_active)
        {
          // timeout so thread will terminate when main program terminates
          if ((m_traceNew.WaitOne(500, true) == true) && (m_b_active == true))
          {
            // reset the event
            m_traceNew.Reset();
            // all new entries of the queue
            while ((true == m_b_active) && (m_queue.Count > 0))
            {
              // get an entry out of the queue
              TraceText temp;
              // Uses the same lock as AppendText. In the shown code Dequeue is called only here,
              // so a Count above zero read outside the lock still holds when the entry is taken.
              lock (m_queue)
              {
                temp = (TraceText)m_queue.Dequeue();
              }
              // dump it
              SafeAppendText(temp);
            } // while the queue is not empty and dispatcher is active
          }
        }	// while m_bisActive
      }
      catch (Exception)
      {
      }
    }

    /// <summary> Add a string to de debugging window (will be sent in Append, async) </summary>
    /// <param name="module">The module name</param>
    /// <param name="text">Text to print</param>
    /// <param name="foreColor">Text fore colour</param>
    /// <param name="backColor">Text back colour</param>
    public TraceText AppendText(string module, string text, Color foreColor, Color backColor)
    {
      // Below capacity the entry is queued. At exactly capacity, one overflow marker is queued
      // instead, making the count capacity+1. Above that, the call queues nothing and returns
      // null. For example, with capacity 100, calls 1 to 100 queue text, call 101 queues the
      // marker, and later calls are dropped until the worker drains the queue.
      TraceText temp = null;
      try
      {
        // Queue is shared with the trace thread under a lock on the queue.
        lock (m_queue)
        {
          if (this.m_queue.Count < m_capacity)
          {
            temp = new TraceText(module, text, foreColor, backColor);
          }
          else if (this.m_queue.Count == m_capacity)
          {
            temp = new TraceText("TRACE_CONTROL", "### TRACE CONTROL BUFFER OVERFLOW ###", Color.White, Color.Red);
          }

          // if we have to print a new text
          if (null != temp)
          {
            this.m_queue.Enqueue(temp);
            // The event is manual-reset, so it stays set until the worker resets it. Entries
            // queued before Start are therefore shown as soon as the worker runs.
            m_traceNew.Set();
          }
        }
      }
      catch (Exception ex)
      {
        throw (ex);
      }
      return temp;
    }

  } // TraceControl

  // text object to forward a text, color
  public class TraceText
  {
    private string m_module;	// module id, e.g. TimeLine_ not really used.
    private string m_text;		// text to print
    private Color m_foreColor;	// text fore color
    private Color m_backColor;	// text back color

    public string Module
    {
      get { return m_module; }
    }
    public string Text
    {
      get { return m_text; }
    }
    public Color ForeColor
    {
      get { return m_foreColor; }
    }
    public Color BackColor
    {
      get { return m_backColor; }
    }

    /// <summary>
    /// Module may be null, in which case SafeAppendText leaves out the module name and its tab.
    /// </summary>
    public TraceText(string module, string text, Color foreColor, Color backColor)
    {
      m_module = module;
      m_text = text;
      m_foreColor = foreColor;
      m_backColor = backColor;
    }
  }  // class TraceText

}	// namespace
