/*
 * Defines ten packet quality-of-service levels with implicit values 0 (LOW) through 9 (HIGH).
 */
using System.Windows.Forms;
using FlexInterop;
using FlexPlugIn;


namespace FlexPlugIn
{
    public enum TCCP_PACKET_QOS
    {
        TCCP_PACKET_QOS_LOW,
        TCCP_PACKET_QOS_1,
        TCCP_PACKET_QOS_2,
        TCCP_PACKET_QOS_3,
        TCCP_PACKET_QOS_MEDIUM,
        /// <summary>
        /// Each member's number matches its implicit value, so QOS_5 equals 5.
        /// </summary>
        TCCP_PACKET_QOS_5,
        TCCP_PACKET_QOS_6,
        TCCP_PACKET_QOS_7,
        TCCP_PACKET_QOS_8,
        TCCP_PACKET_QOS_HIGH,
    };
}
