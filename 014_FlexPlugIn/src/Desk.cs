/*
 * Holds the state of one desk in a booth: its number, a back-reference to the booth, the channel
 * it is on, a channel type and a relay. A desk counts as on exactly when it has a channel. The
 * constructor's defaults of type 0, no channel and relay -1 are the same values Booth.SetDesk
 * restores when it clears all desks.
 */
namespace FlexPlugIn
{
    class Desk
    {
        #region Member variables

        Booth   m_booth;
        int     m_deskNumber;
        int     m_channelType;
        Channel m_channel;
        int     m_relay;

        #endregion // Member variables
        #region Member functions

        public Booth Booth { get { return m_booth; } }
        public int DeskNumber { get { return m_deskNumber; } }
        public bool IsOn { get { return (null != m_channel); } }
        public Channel Channel { get { return m_channel; } set { m_channel = value; } }
        public int ChannelType { get { return m_channelType; } set { m_channelType = value; } }
        public int Relay { get { return m_relay; } set { m_relay = value; } }

        /// <summary>
        /// Desk
        /// </summary>
        /// <param name="booth"></param>
        /// <param name="deskNumber"></param>
        public Desk(Booth booth, int deskNumber)
        {
            m_booth = booth;
            m_deskNumber = deskNumber;
            m_channelType = 0;
            m_channel = null;
            m_relay = -1;
        }
        #endregion // Member functions
    }
}
