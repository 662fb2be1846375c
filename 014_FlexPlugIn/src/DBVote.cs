/*
 * Declares a vote type whose constructor takes a voting item and an option id.
 */
namespace FlexPlugIn
{
    public class DBVote
    {
        DBVotingItem m_votingitem;

        public DBVote(DBVotingItem votingitem, int votingoptionId)
        {
        }
    }
}
