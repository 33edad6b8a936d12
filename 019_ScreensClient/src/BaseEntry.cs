/*
 * Holds the text fields of one competitor that start list and result list entries share, plus a
 * full name and a numeric bib derived from them.
 */
using System;

namespace ScreensClient
{
    public class BaseEntry
    {
        private string _Bib;
        public string Bib
        {
            get { return _Bib; }
            set { _Bib = value; }
        }

        private string _Lastname;
        public string Lastname
        {
            get { return _Lastname; }
            set { _Lastname = value; }
        }

        private string _Firstname;
        public string Firstname
        {
            get { return _Firstname; }
            set { _Firstname = value; }
        }

        private string _LeftCaption;
        public string LeftCaption
        {
            get { return _LeftCaption; }
            set { _LeftCaption = value; }
        }

        private string _RightCaption;
        public string RightCaption
        {
            get { return _RightCaption; }
            set { _RightCaption = value; }
        }

        private string _YearOfBirth;
        public string YearOfBirth
        {
            get { return _YearOfBirth; }
            set { _YearOfBirth = value; }
        }

        private string _Club;
        public string Club
        {
            get { return _Club; }
            set { _Club = value; }
        }

        private string _Nation;
        public string Nation
        {
            get { return _Nation; }
            set { _Nation = value; }
        }

        /// <summary>
        /// Joins with one space and no trimming, so a null or empty Firstname gives a leading space
        /// and a null Lastname gives a trailing one.
        /// </summary>
        public string Name
        {
            get { return Firstname + " " + Lastname; }
        }

        /// <summary>
        /// Bib "12" gives 12 and " 7" gives 7 because TryParse accepts surrounding spaces and a
        /// sign; null, empty, "12a" or a value beyond Int32 give 0, so such bibs rank as 0 when
        /// entries are sorted by bib.
        /// </summary>
        public int BibInteger
        {
            get
            {
                int b = 0;

                if (Int32.TryParse(Bib, out b) == false)
                    return 0;

                return b;
            }
        }

    }
}
