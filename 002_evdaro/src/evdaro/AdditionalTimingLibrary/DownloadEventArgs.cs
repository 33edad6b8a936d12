/*
 * Event data reporting whether a download succeeded, together with an exception field. Both are
 * plain settable values with no check that they agree.
 */
using System;

namespace evdaro.AdditionalTimingLibrary
{
    public class DownloadEventArgs : EventArgs
    {
        private bool m_SucceedingValue;
        private Exception m_ExceptionValue;

        public bool Succeeded
        {
            get
            {
                return m_SucceedingValue;
            }
            set
            {
                m_SucceedingValue = value;
            }
        }

        public Exception Exception
        {
            get
            {
                return m_ExceptionValue;
            }
            set
            {
                m_ExceptionValue = value;
            }
        }
    }
}
