using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using ralririx.src;

namespace trex
{
    /// <summary>
    /// A media file of a track.
    /// </summary>
    public class Media : SessionItem
    {
        public const string XPATH_MEDIA = "media";
        public const string XPATH_FILE = "file";

        public string FileName { get; set; }

        public Media(ITimeLine iTimeLine, string fileName) : base(iTimeLine)
        {
            FileName = fileName;
        }
    }

    /// <summary>
    /// A track of a recording: a name and its media files (only the first one is played).
    /// </summary>
    public class Track : SessionItem
    {
        public const string XPATH_TRACK = "track";
        public const string XPATH_NAME = "name";

        public string Name { get; set; }
        public SessionItemList MediaList { get; private set; }

        public Track(ITimeLine iTimeLine, string name) : base(iTimeLine)
        {
            Name = name;
            MediaList = new SessionItemList(iTimeLine, this);
        }
    }

    /// <summary>
    /// A recording: tracks played together, their markers and the duration.
    /// </summary>
    public class Recording : SessionItem
    {
        public const string XPATH_RECORDING = "recording";
        public const string XPATH_DURATION = "duration";

        public SessionItemList TrackList { get; private set; }
        public TimeSpan Duration { get; set; }

        public Recording(ITimeLine iTimeLine) : base(iTimeLine)
        {
            TrackList = new SessionItemList(iTimeLine, this);
        }

        /// <summary>
        /// The file a split part of fileName is written to: the seconds where the part starts are
        /// added to the name, e.g. "talk.wav" and 90 give "talk.000090.wav".
        /// </summary>
        public static string SplitFileName(string fileName, int seconds)
        {
            return Path.ChangeExtension(fileName, seconds.ToString("000000") + Path.GetExtension(fileName));
        }

        /// <summary>
        /// One recording a split (milliseconds from the start) into recordings: the same tracks
        /// with the split file names, the markers inside the split moved to its start, and the
        /// split's length. False when there is no split or a track has not exactly one media file.
        /// </summary>
        public bool SplitBySplitList(SplitList splitList, SessionItemList recordings)
        {
            try
            {
                if (splitList == null || splitList.Count == 0)
                {
                    return false;
                }
                foreach (Selection split in splitList)
                {
                    Recording recording = new Recording(m_iTimeLine);
                    recording.Duration = TimeSpan.FromMilliseconds(split.Right - split.Left);
                    foreach (Track track in TrackList)
                    {
                        if (track.MediaList.Count != 1)
                        {
                            return false;
                        }
                        Track part = new Track(m_iTimeLine, track.Name);
                        part.MediaList.Add(new Media(m_iTimeLine, SplitFileName(((Media)track.MediaList[0]).FileName, split.Left / 1000)));
                        recording.TrackList.Add(part);
                    }
                    foreach (Marker marker in MarkerList)
                    {
                        if (marker.TimeOffset.TotalMilliseconds >= split.Left && marker.TimeOffset.TotalMilliseconds < split.Right)
                        {
                            recording.MarkerList.Add(marker.Type, marker.ID, marker.Name, marker.Info, marker.DateTime,
                                marker.TimeOffset - TimeSpan.FromMilliseconds(split.Left), true);
                        }
                    }
                    recordings.Add(recording);
                }
                return true;
            }
            catch (Exception exc)
            {
                m_iTimeLine.Error(exc);
            }
            return false;
        }

        /// <summary>
        /// The recording as text: its duration, then its tracks with their media files and, when
        /// asked, its markers.
        /// </summary>
        public string Serialize(bool b_tracks, bool b_markers)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Duration: " + TimeLine.FormatSpanString(Duration) + "\r\n");
            if (b_tracks)
            {
                foreach (Track track in TrackList)
                {
                    foreach (Media media in track.MediaList)
                    {
                        sb.Append(track.Name + ": " + media.FileName + "\r\n");
                    }
                }
            }
            if (b_markers)
            {
                foreach (Marker marker in MarkerList)
                {
                    sb.Append(TimeLine.FormatSpanString(marker.TimeOffset) + " " + marker.Type + " " + marker.Name + "\r\n");
                }
            }
            return sb.Append("\r\n").ToString();
        }
    }

    /// <summary>
    /// A session: its recordings, kept in a .txs file, the XML these classes write and read:
    /// &lt;session&gt;&lt;recording duration&gt;&lt;track name&gt;&lt;media file/&gt;&lt;/track&gt;&lt;marker …/&gt;&lt;/recording&gt;&lt;/session&gt;.
    /// It is the top of the change chain: a change anywhere below sets Changed and raises OnChanged.
    /// </summary>
    public class Session : SessionItem
    {
        public const string XPATH_SESSION = "session";

        private bool m_b_changed;

        public event EventHandler OnChanged;

        public SessionItemList RecordingList { get; private set; }

        /// <summary>The .txs file; null for a session made from an audio file and not saved yet.</summary>
        public string SessionFile { get; set; }

        public override bool Changed
        {
            get { return m_b_changed; }
            set
            {
                m_b_changed = value;
                if (value && OnChanged != null)
                {
                    OnChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// A new session of one recording with one track playing the audio file; the duration is
        /// read from a WAV file's header (0 otherwise: the player reads it when it plays).
        /// </summary>
        public Session(ITimeLine iTimeLine, string audioFile) : base(iTimeLine)
        {
            RecordingList = new SessionItemList(iTimeLine, this);
            Recording recording = new Recording(iTimeLine);
            recording.Duration = WavDuration(audioFile);
            Track track = new Track(iTimeLine, Path.GetFileNameWithoutExtension(audioFile));
            track.MediaList.Add(new Media(iTimeLine, audioFile));
            recording.TrackList.Add(track);
            RecordingList.Add(recording);
        }

        /// <summary>A session read from its .txs file.</summary>
        public Session(ITimeLine iTimeLine, string sessionFile, bool b_sessionFile) : base(iTimeLine)
        {
            RecordingList = new SessionItemList(iTimeLine, this);
            SessionFile = sessionFile;
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.XmlResolver = null;
            XPathDocument document;
            using (XmlReader reader = XmlReader.Create(sessionFile, settings))
            {
                document = new XPathDocument(reader);
            }
            XPathNodeIterator recordings = document.CreateNavigator().Select(XPATH_SESSION + "/" + Recording.XPATH_RECORDING);
            while (recordings.MoveNext())
            {
                Recording recording = new Recording(iTimeLine);
                recording.Duration = TimeLine.DeFormatSpanString(recordings.Current.GetAttribute(Recording.XPATH_DURATION, ""));
                XPathNodeIterator tracks = recordings.Current.Select(Track.XPATH_TRACK);
                while (tracks.MoveNext())
                {
                    Track track = new Track(iTimeLine, tracks.Current.GetAttribute(Track.XPATH_NAME, ""));
                    XPathNodeIterator media = tracks.Current.Select(Media.XPATH_MEDIA);
                    while (media.MoveNext())
                    {
                        track.MediaList.Add(new Media(iTimeLine, media.Current.GetAttribute(Media.XPATH_FILE, "")));
                    }
                    recording.TrackList.Add(track);
                }
                recording.MarkerList.Read(recordings);
                RecordingList.Add(recording);
            }
            Changed = false;
        }

        /// <summary>Writes the session to SessionFile; the session is then unchanged.</summary>
        public bool Save()
        {
            try
            {
                using (XmlTextWriter tw = new XmlTextWriter(SessionFile, Encoding.UTF8))
                {
                    tw.Formatting = Formatting.Indented;
                    tw.WriteStartDocument();
                    tw.WriteStartElement(XPATH_SESSION);
                    foreach (Recording recording in RecordingList)
                    {
                        tw.WriteStartElement(Recording.XPATH_RECORDING);
                        tw.WriteAttributeString(Recording.XPATH_DURATION, TimeLine.FormatSpanString(recording.Duration));
                        foreach (Track track in recording.TrackList)
                        {
                            tw.WriteStartElement(Track.XPATH_TRACK);
                            tw.WriteAttributeString(Track.XPATH_NAME, track.Name);
                            foreach (Media media in track.MediaList)
                            {
                                tw.WriteStartElement(Media.XPATH_MEDIA);
                                tw.WriteAttributeString(Media.XPATH_FILE, media.FileName);
                                tw.WriteEndElement();
                            }
                            tw.WriteEndElement();
                        }
                        recording.MarkerList.Save(tw);
                        tw.WriteEndElement();
                    }
                    tw.WriteEndElement();
                    tw.WriteEndDocument();
                }
                Changed = false;
                return true;
            }
            catch (Exception exc)
            {
                m_iTimeLine.Error(exc);
            }
            return false;
        }

        /// <summary>
        /// Shows the session in the tree: a node per recording with its duration, under it the
        /// tracks, their media files and the markers, as asked.
        /// </summary>
        public void PopulateTreeView(TreeView treeView, bool b_tracks, bool b_media, bool b_markers)
        {
            treeView.BeginUpdate();
            treeView.Nodes.Clear();
            TreeNode root = treeView.Nodes.Add(SessionFile != null ? Path.GetFileName(SessionFile) : "New session");
            int i = 1;
            foreach (Recording recording in RecordingList)
            {
                TreeNode nodeRecording = root.Nodes.Add("Recording " + (i++) + " (" + TimeLine.FormatSpanString(recording.Duration) + ")");
                foreach (Track track in recording.TrackList)
                {
                    if (b_tracks)
                    {
                        TreeNode nodeTrack = nodeRecording.Nodes.Add(track.Name);
                        foreach (Media media in track.MediaList)
                        {
                            if (b_media)
                            {
                                nodeTrack.Nodes.Add(media.FileName);
                            }
                        }
                    }
                }
                foreach (Marker marker in recording.MarkerList)
                {
                    if (b_markers)
                    {
                        nodeRecording.Nodes.Add(TimeLine.FormatSpanString(marker.TimeOffset) + " " + marker.Name);
                    }
                }
            }
            treeView.ExpandAll();
            treeView.EndUpdate();
        }

        /// <summary>The length of a PCM WAV file from its header; zero for any other file.</summary>
        private static TimeSpan WavDuration(string fileName)
        {
            try
            {
                using (BinaryReader br = new BinaryReader(File.OpenRead(fileName)))
                {
                    if (new string(br.ReadChars(4)) != "RIFF")
                    {
                        return TimeSpan.Zero;
                    }
                    br.ReadBytes(8);
                    int byteRate = 0;
                    while (br.BaseStream.Position + 8 <= br.BaseStream.Length)
                    {
                        string id = new string(br.ReadChars(4));
                        int size = br.ReadInt32();
                        if (id == "fmt ")
                        {
                            byte[] fmt = br.ReadBytes(size);
                            byteRate = BitConverter.ToInt32(fmt, 8);
                        }
                        else if (id == "data")
                        {
                            return byteRate > 0 ? TimeSpan.FromMilliseconds(size * 1000L / byteRate) : TimeSpan.Zero;
                        }
                        else
                        {
                            br.BaseStream.Seek(size + (size & 1), SeekOrigin.Current);
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            return TimeSpan.Zero;
        }
    }
}
