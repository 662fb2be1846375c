/*
 * Keeps the desks of one booth and their channel and relay assignments, and reports changes to a
 * FlexPlugInTis object through NotifyDesk and NotifyRelay. Desks are found by their position in an
 * internal list, so desk number n is the nth desk added. SetDesk is the single place where
 * assignments change: desk number 0 resets every desk, and any other number updates one desk and
 * sends notices only for values that actually changed. Channels point back to the desk that last
 * took them, and the reset uses that link to decide which desks release their channel. Errors are
 * reported to the IFlexPlugIn host instead of being thrown.
 */
using System;
using FlexInterop;

namespace FlexPlugIn
{
    class Booth
    {
        #region Member variables

        /// <summary>
        /// Passed back as the source whenever this booth reports an error to m_iFlexPlugIn.
        /// </summary>
        FlexPlugInTis       m_flexPlugInTis;
        IFlexPlugIn         m_iFlexPlugIn;

        int                 m_boothNumber;
        Channel             m_channel;
        /// <summary>
        /// Desks in the order added; GetDesk treats desk number n as position n-1 in this list, not
        /// as the number stored inside the Desk.
        /// </summary>
        System.Collections.ArrayList    m_deskList;
        /// <summary>
        /// -1 is the value used here and in Desk for no relay.
        /// </summary>
        int                 m_relay;

        #endregion // Member variables
        #region Member functions

        /// <summary>
        /// Booth
        /// </summary>
        public Booth(FlexPlugInTis flexPlugInTis, IFlexPlugIn iFlexPlugIn, int boothNumber)
        {
            m_flexPlugInTis = flexPlugInTis;
            m_iFlexPlugIn = iFlexPlugIn;
            m_boothNumber = boothNumber;
            m_channel = null;
            m_deskList = new System.Collections.ArrayList();
            m_relay = -1;
        }

        public int BoothNumber { get { return m_boothNumber; } }
        public int DeskCount { get { return m_deskList.Count; } }
        public Channel Channel { get { return m_channel; } set { m_channel = value; } }
        public int Relay { get { return m_relay; } set { m_relay = value; } }

        /// <summary>
        /// AddDesk
        /// </summary>
        /// <param name="number"></param>
        public void AddDesk(int number)
        {
            try
            {
                // The number is stored only in the Desk, so desks must be added as 1, 2, 3 and so
                // on for GetDesk to match; the first desk added is always found as desk 1 whatever
                // number it was given.
                m_deskList.Add(new Desk(this, number));
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError(m_flexPlugInTis, "FlexPlugInTis exception error", e.ToString());
            }
        }

        /// <summary>
        /// GetDesk
        /// </summary>
        /// <param name="deskNumber"></param>
        /// <returns></returns>
        public Desk GetDesk(int deskNumber)
        {
            try
            {
                // Zero is not an error here, because SetDesk uses it to mean every desk, so a
                // lookup for it yields null without a report.
                if (0 == deskNumber)
                    return null;

                // Valid numbers run from 1 to DeskCount; with three desks, 3 returns the element
                // at index 2, while 4 is reported and yields null.
                if ((deskNumber < 0) || (deskNumber > m_deskList.Count))
                {
                    m_iFlexPlugIn.FlexPlugInError(m_flexPlugInTis, "FlexPlugInTis error", "Wrong desk number '" + deskNumber + "' specified for booth.");
                    return null;
                }

                return m_deskList[deskNumber - 1] as Desk;
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError(m_flexPlugInTis, "FlexPlugInTis exception error", e.ToString());
            }
            return null;
        }

        /// <summary>
        /// SetDesk
        /// </summary>
        /// <param name="tis"></param>
        /// <param name="deskNumber"></param>
        /// <param name="channelType"></param>
        /// <param name="channel"></param>
        /// <param name="relay"></param>
        public void SetDesk(FlexPlugInTis tis, int deskNumber, int channelType, Channel channel, int relay)
        {
            if (0 == deskNumber)
            {
                foreach (Desk d in m_deskList)
                {
                    if (null != d.Channel)
                    {
                        // Only a desk that is still its channel's current Desk sends release
                        // notices, so a channel since taken by another desk is not released on the
                        // old desk's behalf; NotifyDesk goes out once for channel type 0 and once
                        // for type 1, with desk number 0.
                        if (d == d.Channel.Desk)
                        {
                            tis.NotifyRelay(d.Channel.ChannelNumber, -1);
                            tis.NotifyDesk(d.Booth.BoothNumber, deskNumber, -1, "", false, 0);
                            tis.NotifyDesk(d.Booth.BoothNumber, deskNumber, -1, "", false, 1);
                        }
                    }
                    // Every desk gets the same defaults the Desk constructor sets, whether or not
                    // notices were sent for it.
                    d.Channel = null;
                    d.ChannelType = 0;
                    d.Relay = -1;
                }
            }
            else
            {
                Desk desk = GetDesk(deskNumber);
                if (null != desk)
                {
                    // Captured before desk.Channel is overwritten, because the relay notice below
                    // may have to target the channel being released.
                    Channel previousChannel = desk.Channel;
                    desk.ChannelType = channelType;
                    // A desk notice goes out only when the channel changes; a null channel is
                    // announced as number -1, empty language and off, and a change of channel type
                    // alone is not announced.
                    if (desk.Channel != channel)
                    {
                        tis.NotifyDesk(desk.Booth.BoothNumber, deskNumber, ((null != channel) ? channel.ChannelNumber : -1), ((null != channel) ? channel.Language : ""), (null != channel), channelType);
                    }
                    desk.Channel = channel;
                    if (null != channel)
                        channel.Desk = desk;
                    if (desk.Relay != relay)
                    {
                        // Example: a desk on channel 5 with relay 2 is set to no channel and relay
                        // 3; the relay differs, so NotifyRelay(5, -1) releases the relay on the
                        // old channel, and desk.Relay still becomes 3.
                        Channel relayChannel = (null != channel) ? channel : previousChannel;
                        if (null != relayChannel)
                            tis.NotifyRelay(relayChannel.ChannelNumber, ((null != channel) ? relay : -1));
                    }
                    desk.Relay = relay;
                }
            }
        }
        #endregion // Member functions
    }
}
