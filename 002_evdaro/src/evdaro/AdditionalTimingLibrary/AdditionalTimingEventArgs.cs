/*
 * Carries one timing impulse or transponder passing: transponder code, bib as text and as integer,
 * group, timestamp, channel and channel type. Derived flags classify the impulse: whether it
 * counts as evaluated, whether it came from a transponder, and whether that transponder still
 * lacks a bib.
 */
using System;
using evdaro.Competition;
using evdaro.Communication.Timing;

namespace evdaro.AdditionalTimingLibrary
{
    public class AdditionalTimingEventArgs : EventArgs
    {
        private string m_TransponderCodeValue;
        private string m_BibValue;
        /// <summary>
        /// Kept apart from the text bib. CanBeConsideredEvaluatedImpulse tests only this value, so
        /// a zero or negative number disqualifies the impulse even when Bib holds text.
        /// </summary>
        private int m_BibIntegerValue;
        private string m_GroupValue;
        private Time m_TimestampValue;
        private ChannelTypes m_Type;
        private string m_Channel;

        public string TransponderCode
        {
            get
            {
                return m_TransponderCodeValue;
            }
            set
            {
                m_TransponderCodeValue = value;
            }
        }
        public string Bib
        {
            get
            {
                return m_BibValue;
            }
            set
            {
                m_BibValue = value;
            }
        }
        public int BibInteger
        {
            get
            {
                return m_BibIntegerValue;
            }
            set
            {
                m_BibIntegerValue = value;
            }
        }
        public string Group
        {
            get
            {
                return m_GroupValue;
            }
            set
            {
                m_GroupValue = value;
            }
        }
        public Time Timestamp
        {
            get
            {
                return m_TimestampValue;
            }
            set
            {
                m_TimestampValue = value;
            }
        }
        public ChannelTypes Type
        {
            get
            {
                return m_Type;
            }
            set
            {
                m_Type = value;
            }
        }
        public bool CanBeConsideredEvaluatedImpulse
        {
            get
            {
                // True only for a positive integer bib on a Regular or Manually channel. For
                // example, bib 7 on Manually is true, bib 0 on Regular is false, and any other
                // channel type is false.
                if (BibInteger <= 0)
                    return false;
                if (Type == ChannelTypes.Regular)
                    return true;
                return Type == ChannelTypes.Manually;
            }
        }
        public bool IsTransponder
        {
            get
            {
                return !string.IsNullOrEmpty(this.TransponderCode);
            }
        }
        public bool IsTransponderAndNeedsBibMapping
        {
            get
            {
                // A passing with a transponder code but a null or empty Bib still needs its bib
                // looked up.
                return IsTransponder && string.IsNullOrEmpty(this.Bib);
            }
        }
        public bool IsTransponderAndIsMappedAlready
        {
            get
            {
                // Complement of the previous flag among transponder passings. Both flags are false
                // when TransponderCode is null or empty.
                return IsTransponder && !string.IsNullOrEmpty(this.Bib);
            }
        }

        public string Channel
        {
            get
            {
                return m_Channel;
            }
            set
            {
                m_Channel = value;
            }
        }
    }
}
