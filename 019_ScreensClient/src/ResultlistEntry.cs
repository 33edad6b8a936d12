/*
 * Result list entry that adds rank, result text and a selection flag to BaseEntry, and a comparer
 * that orders entries by the time parsed from Result and then by numeric bib.
 */
using System;
using System.Collections.Generic;
using evdaro.Competition;

namespace ScreensClient
{
    public class ResultlistEntry : BaseEntry
    {
        private string _Rank;
        public string Rank
        {
            get { return _Rank; }
            set { _Rank = value; }
        }

        private string _Result;
        public string Result
        {
            get { return _Result; }
            set { _Result = value; }
        }

        private bool _Selected;
        public bool Selected
        {
            get { return _Selected; }
            set { _Selected = value; }
        }

        /// <summary>
        /// Parses Result again on every read, so each Compare call parses two strings.
        /// </summary>
        public Time Runtime
        {
            get { return new Time(Result, false); }
        }
    }
    
    public class ResultlistSorter : IComparer<ResultlistEntry>
    {
        public int Compare(ResultlistEntry x, ResultlistEntry y)
        {
            // Same reference gives 0; two different entries with equal time and bib fall through
            // and also give 0 at the end.
            if (x == y)
                return 0;

            int res = x.Runtime.CompareTo(y.Runtime);

            if (res != 0)
                return res;

            // Ties in time are broken by number, so bib "3" sorts before "12", and unparseable
            // bibs count as 0 and come first.
            if (x.BibInteger < y.BibInteger)
                return -1;
            else if (x.BibInteger > y.BibInteger)
                return 1;

            return 0;
        }
    }
}
