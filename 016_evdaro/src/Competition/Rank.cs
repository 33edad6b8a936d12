using System;

namespace evdaro.Competition
{
    /// <summary>
    /// Ranking of a participant
    /// </summary>
    [Serializable]
    public class Rank
    {
        /// <summary>
        /// Character for ex aequo
        /// </summary>
        public static string ExAequoSign = "=";
        /// <summary>
        /// Ranking value
        /// </summary>
        public int Value { get; set; }
        /// <summary>
        /// Is a ex aequo ?
        /// </summary>
        public bool Equal { get; set; }
        /// <summary>
        /// Winner when ties
        /// </summary>
        public bool FirstWhenTied { get; set; }
        /// <summary>
        /// Ranked on a photo finish cam ?
        /// </summary>
        public bool IsPhotofinish { get; set; }
        /// <summary>
        /// Ctor
        /// </summary>
        public Rank()
        {
            // 0 is the unranked value, which ToString prints as empty.
            this.Value = 0;
            this.Equal = false;
            this.FirstWhenTied = false;
        }
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="rank"></param>
        public Rank(int rank)
        {
            // The other flags keep their default of false.
            this.Value = rank;
        }
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="rank"></param>
        /// <param name="equal"></param>
        public Rank(int rank, bool equal)
        {
            this.Value = rank;
            this.Equal = equal;
        }
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="rank"></param>
        /// <param name="equal"></param>
        /// <param name="firstWhenTied"></param>
        public Rank(int rank, bool equal, bool firstWhenTied)
        {
            this.Value = rank;
            this.Equal = equal;
            this.FirstWhenTied = firstWhenTied;
        }
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="rank"></param>
        /// <param name="equal"></param>
        /// <param name="firstWhenTied"></param>
        /// <param name="isPhotofinish"></param>
        public Rank(int rank, bool equal = false, bool firstWhenTied = false, bool isPhotofinish = false)
        {
            this.Value = rank;
            this.Equal = equal;
            this.FirstWhenTied = firstWhenTied;
            this.IsPhotofinish = isPhotofinish;
        }
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="rank"></param>
        public Rank(Rank rank)
        {
            // IsPhotofinish is not copied, so the copy has it false.
            this.Value = rank.Value;
            this.Equal = rank.Equal;
            this.FirstWhenTied = rank.FirstWhenTied;
        }

	    /// <summary>
	    /// To string without point at the end
	    /// </summary>
	    /// <returns></returns>
	    public override string ToString()
        {
            // A value of 0 means unranked and prints as an empty string, even when Equal is set.
            if (this.Value == 0) { return ""; }
            // A tie shows the sign before the number, for example Value 3 with Equal gives "=3".
            return (this.Equal ? ExAequoSign : "") + this.Value.ToString();
        }
        /// <summary>
        /// To string, with point or not ?
        /// </summary>
        /// <param name="withPoint"></param>
        /// <returns></returns>
        public string ToString(bool withPoint)
        {
            if (this.Value == 0) { return ""; }
            // Same rules as ToString(), with a trailing point when asked, for example "=3.".
            return (this.Equal ? ExAequoSign : "") + this.Value.ToString() + (withPoint ? "." : "");
        }
    }
}
