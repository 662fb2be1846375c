/*
 * Holds the play setup for one recording of a session: Initialize stores the session and calls
 * SetRecording, which picks a recording by index and derives from it a media list and a list of
 * channel names. The properties only expose this cached state, so Initialize must run before any
 * of it is set.
 */
using System;
using ralririx.src;
using trex;

namespace TReX
{
    public class PlayConfig
    {
        public Session Session
        {
            get
            {
                return m_session;
            }
        }

        public Recording Recording
        {
            get
            {
                return m_recording;
            }
        }

        public SessionItemList MediaList
        {
            get
            {
                return m_mediaList;
            }
        }

        public string[] ChannelNameList
        {
            get
            {
                return m_channelNameList;
            }
        }

        /// <summary>
        /// The timeline is kept only so each media list SetRecording builds is created with it.
        /// </summary>
        public PlayConfig(ITimeLine iTimeLine)
        {
            try
            {
                m_iTimeLine = iTimeLine;
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        public void Initialize(Session session, int recordingIndex)
        {
            // get session
            try
            {
                m_session = session;
                SetRecording(recordingIndex);
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Clears all cached state first, so a call with an index past the end leaves the
        /// recording, media list and channel names all null and returns null. Needs a session from
        /// Initialize, or reading RecordingList throws.
        /// </summary>
        public Recording SetRecording(int index)
        {
            m_recording = null;
            m_recording = null;
            m_mediaList = null;
            m_channelNameList = null;
            try
            {
                if (index < m_session.RecordingList.Count)
                {
                    // get recording
                    m_recording = (Recording)m_session.RecordingList[index];

                    // get medialist
                    m_mediaList = new SessionItemList(m_iTimeLine);
                    // With no tracks, the media list stays empty and the channel names stay null.
                    if (m_recording.TrackList.Count > 0)
                    {
                        foreach (Track track in m_recording.TrackList)
                        {
                            if (track.MediaList.Count > 0)
                            {
                                // Takes only each track's first media item; tracks without media
                                // are skipped, so list positions need not match track indexes.
                                m_mediaList.Add(track.MediaList[0]);
                            }
                        }

                        // Slot zero is a "none" entry, so track i sits at i + 1; three tracks give
                        // four names.
                        m_channelNameList = new string[m_recording.TrackList.Count + 1];
                        m_channelNameList[0] = "*** None ***";
                        for (int i = 0; i < m_recording.TrackList.Count; i++)
                        {
                            m_channelNameList[i + 1] = ((Track)m_recording.TrackList[i]).Name;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                throw exception;
            }
            return m_recording;
        }

        private ralririx.src.ITimeLine m_iTimeLine = null;
        private Session m_session = null;
        private Recording m_recording = null;
        private SessionItemList m_mediaList = null;
        private string[] m_channelNameList;

    }
}
