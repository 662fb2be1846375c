/*
 * Packages data for plug-ins that have registered as sinks of another plug-in, with one
 * DataSinkClient per registered plug-in held in a DataSinkClientList. Each client remembers the
 * format its plug-in asked for, which is "string" until SetClientFormat changes it.
 * CreateDataSinkList turns data plus metadata into an object array that always has the data in
 * slot 0 and the format name in slot 1, with further slots depending on the format.
 */
using System.Collections;
using System.Windows.Forms;
using FlexInterop;
using FlexPlugIn;
using FlexXML;

namespace FlexPlugIn
{
  public class DataSinkClient
  {
    private FlexPlugInBase  m_flexPlugIn;
    private string          m_format;

    public FlexPlugInBase FlexPlugInBase
    {
      get
      {
        return(m_flexPlugIn);
      }
    }
    public string Format
    {
      get
      {
        return(m_format);
      }
      set
      {
        m_format = value;
      }
    }

    public DataSinkClient(FlexPlugInBase flexPlugIn)
    {
      m_flexPlugIn = flexPlugIn;
      // New clients receive plain strings until the owning plug-in's DataSinkSetFormat changes the
      // format.
      m_format = FlexPlugInBase.DATA_FORMAT_STRING;
    }

    /// <summary>
    /// Extra slots depend on the format. "byte[]" adds start and count, and "communication.string"
    /// adds direction and otherSide. "communication.byte[]" adds all four, e.g. {data, format,
    /// "rx", peer, 0, 10}. Any other format, including an unknown one, yields only {data, format},
    /// and arguments the format does not use are dropped.
    /// </summary>
    public object[] CreateDataSinkList(string format, object data, uint start, uint count, string direction, string otherSide)
    {
      object[] dataList = null;

      switch (format)
      {
        case FlexPlugInBase.DATA_FORMAT_BYTE_ARRAY:
          dataList = new object[4];
          dataList[2] = start;
          dataList[3] = count;
          break;
        case FlexPlugInBase.DATA_FORMAT_COMMUNICATION_STRING:
          dataList = new object[4];
          dataList[2] = direction;
          dataList[3] = otherSide;
          break;
        case FlexPlugInBase.DATA_FORMAT_COMMUNICATION_BYTE_ARRAY:
          dataList = new object[6];
          dataList[2] = direction;
          dataList[3] = otherSide;
          dataList[4] = start;
          dataList[5] = count;
          break;
        case FlexPlugInBase.DATA_FORMAT_STRING:
        default:
          dataList = new object[2];
          break;
      }
      dataList[0] = data;
      dataList[1] = format;
      return(dataList);
    }
    public object[] CreateDataSinkList(string data)
    {
      return(CreateDataSinkList("string", data, 0, 0, "unknown", "unknown"));
    }
    public object[] CreateDataSinkList(byte[] data, uint start, uint count)
    {
      return(CreateDataSinkList("byte[]", data, start, count, "unknown", "unknown"));
    }
    /// <summary>
    /// Uses this client's Format, so the same call produces a 2-, 4- or 6-slot array depending on
    /// the format the client chose.
    /// </summary>
    public object[] CreateDataSinkList(string data, string direction, string otherSide)
    {
      return(CreateDataSinkList(Format, data, 0, 0, direction, otherSide));
    }
    public object[] CreateDataSinkList(object data, uint start, uint count, string direction, string otherSide)
    {
      return(CreateDataSinkList(Format, data, start, count, direction, otherSide));
    }
  }

  public class DataSinkClientList : ArrayList
  {
    private ArrayList m_formatList;

    public DataSinkClientList()
    {
      m_formatList = new ArrayList();
    }

    public void Add(FlexPlugInBase flexPlugIn)
    {
      if (null == flexPlugIn)
      {
        return;
      }
      // A DataSinkClient is not a FlexPlugInBase, so this binds to ArrayList.Add(object) rather
      // than recursing. There is no duplicate check, so registering the same plug-in twice gives
      // two entries.
      Add(new DataSinkClient(flexPlugIn));
    }
    public void Remove(FlexPlugInBase flexPlugIn)
    {
      DataSinkClient dataSinkClient;

      if (null == flexPlugIn)
      {
        return;
      }
      dataSinkClient = FindDataSinkClient(flexPlugIn);
      if (dataSinkClient != null)
      {
        // Binds to ArrayList.Remove(object), which removes only the first matching entry.
        Remove(dataSinkClient);
      }
    }
    private DataSinkClient FindDataSinkClient(FlexPlugInBase flexPlugIn)
    {
      // Matches by reference, and the foreach cast requires every element of the list to be a
      // DataSinkClient.
      foreach (DataSinkClient dataSinkClient in this)
      {
        if (dataSinkClient.FlexPlugInBase == flexPlugIn)
        {
          return(dataSinkClient);
        }
      }
      return (null);
    }
    public void SetClientFormat(FlexPlugInBase flexPlugIn, string format)
    {
      DataSinkClient dataSinkClient = FindDataSinkClient(flexPlugIn);

      // A plug-in that never registered is silently ignored.
      if (dataSinkClient != null)
      {
        dataSinkClient.Format = format;
      }
    }
  }
}
