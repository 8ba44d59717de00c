namespace Reef
{
    /// <summary>
    /// How many quiz questions one participant has answered, and whether the last vote came from a clicker.
    /// </summary>
    public class VoteProgress
    {
        public int Votes { get; private set; }
        public bool IsVoteFromClicker { get; private set; }

        public VoteProgress(int votes, bool isClicker)
        {
            Votes = votes;
            IsVoteFromClicker = isClicker;
        }
    }
}
