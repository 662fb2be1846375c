using System;

using System.Drawing.Design;
using System.Windows.Forms;


namespace ralririx.src
{
  /// <summary>
  /// Change of the timeline offset.
  /// </summary>
  public class OnOffsetChangedEventArgs : EventArgs
  {
    private int m_offset;

    public OnOffsetChangedEventArgs(int offset)
    {
      m_offset = offset;
    }
    public int Offset
    {
      get { return m_offset; }
    }
  }
  /// <summary>
  /// Editing markers
  /// </summary>
  public class OnMarkerEditEventArgs : EventArgs
  {
    private Marker m_marker;
    public OnMarkerEditEventArgs(Marker marker)
    {
      m_marker = marker;
    }
    public Marker Marker
    {
      get { return m_marker; }
    }
  }

  /// <summary>
  /// Adding a marker at an offset given in milliseconds.
  /// </summary>
  public class OnMarkerAddEventArgs : EventArgs
  {
    private TimeSpan m_offset;

    public OnMarkerAddEventArgs(int offset)
    {
      // The int is taken as milliseconds, e.g. 1500 gives 1.5 seconds.
      m_offset = new TimeSpan(0, 0, 0, 0, offset);
    }
    public TimeSpan Offset
    {
      get { return m_offset; }
    }
  }

  /// <summary>
  /// Splitting at a selection
  /// </summary>
  public class OnSplitEventArgs : EventArgs
  {
    private Selection m_split;

    public OnSplitEventArgs(Selection split)
    {
      m_split = split;
    }
    public Selection Split
    {
      get { return m_split; }
    }

  }
}
