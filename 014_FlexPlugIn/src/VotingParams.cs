/*
 * Holds independent boolean voting flags with public getters and setters and no validation or
 * coupling between them.
 */
namespace FlexPlugIn
{
    public class VotingParams
    {
        private bool m_b_realtime;
        private bool m_b_secret;
        private bool m_b_voting;
        /// <summary>
        /// This changes only through the GotNewResult setter; nothing here clears it after a read.
        /// </summary>
        private bool m_b_newResult;
        private bool m_b_notifyAgendaEdit;
        private bool m_b_notifyAgendaResults;
        
        public bool IsVoting
        {
            get
            {
                return m_b_voting;
            }

            set
            {
                m_b_voting = value;
            }
        }
        
        public bool IsRealtime
        {
            get
            {
                return m_b_realtime;
            }

            set
            {
                m_b_realtime = value;
            }
        }
        
        public bool IsSecret
        {
            get
            {
                return m_b_secret;
            }

            set
            {
                m_b_secret = value;
            }
        }
        
        public bool GotNewResult
        {
            get
            {
                return m_b_newResult;
            }

            set
            {
                m_b_newResult = value;
            }
        }
        
        public bool NotifyAgendaEdit
        {
            get
            {
                return m_b_notifyAgendaEdit;
            }

            set
            {
                m_b_notifyAgendaEdit = value;
            }
        }
        
        public bool NotifyAgendaResults
        {
            get
            {
                return m_b_notifyAgendaResults;
            }

            set
            {
                m_b_notifyAgendaResults = value;
            }
        }
        
        /// <summary>
        /// IsRealtime and both agenda notification flags start true, while IsSecret, IsVoting and
        /// GotNewResult start false, so a fresh instance reports no vote in progress and no pending
        /// result.
        /// </summary>
        public VotingParams()
        {
            IsRealtime = true;
            IsSecret = false;
            IsVoting = false;
            GotNewResult = false;

            NotifyAgendaResults = true;
            NotifyAgendaEdit = true;
        }
    }
}
