/*
 * Plain data record for one competitor: identity, grouping and info fields, then total and finish
 * results, with enumState giving the outcome code.
 */
namespace evdaro.Competition
{
    public class Competitor
    {
        // info
        public string Lastname, Firstname, Nation, Code, Club, Team, Sex;
        public int Bib, Year;
        public int ClassID, ClubID, TeamID;
        public string GroupBy1, GroupBy2;
        public string Info1, Info2;
        public string Points;
        // result
        public Rank TotalRank;
        public int TotalTime, TotalDiff;
        public enumState TotalState;
        public Rank FinishRank;
        public int FinishTime;
        public float Speed;

        /// <summary>
        /// OK has value 0, so an unset TotalState reads as OK.
        /// </summary>
        public enum enumState
        {
            OK = 0,
            NotOK = 1,
            DNS = 2,
            DNF = 3,
            DSQ = 4,
            MIS = 5,
        }
    }
}
