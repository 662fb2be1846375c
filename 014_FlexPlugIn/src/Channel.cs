/*
 * Holds one channel: a number fixed at construction, a changeable language, and the Desk that last
 * took it through Booth.SetDesk, which Booth reads to decide whether that desk may release the
 * channel.
 */
namespace FlexPlugIn
{
    class Channel
    {
        #region Member variables

        int         m_channelNumber;
        string      m_language;
        /// <summary>
        /// Null until Booth.SetDesk assigns this channel to a desk; compared against each desk when
        /// a booth clears all desks.
        /// </summary>
        Desk        m_desk;

        #endregion // Member variables
        #region Member functions

        public int ChannelNumber { get { return m_channelNumber; } }
        public string Language { get { return m_language; } set { m_language = value; } }
        public Desk Desk { get { return m_desk; } set { m_desk = value; } }

        /// <summary>
        /// Channel
        /// </summary>
        /// <param name="channelNumber"></param>
        /// <param name="language"></param>
        public Channel(int channelNumber, string language)
        {
            m_channelNumber = channelNumber;
            m_language = language;
            m_desk = null;
        }
        #endregion // Member functions
    }
}
