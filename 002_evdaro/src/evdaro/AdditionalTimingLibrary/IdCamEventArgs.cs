/*
 * Event data carrying one untyped object in Object. Receivers have to cast it to the type they
 * expect.
 */
using System;

namespace evdaro.AdditionalTimingLibrary
{
    public class IdCamEventArgs : EventArgs
    {
        private object m_ObjectValue;
        public object Object
        {
            get
            {
                return m_ObjectValue;
            }
            set
            {
                m_ObjectValue = value;
            }
        }
    }
}
