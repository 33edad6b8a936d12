/*
 * Holds one meet-wide value, the Precision, as a plain get/set property.
 */
using evdaro.Competition;

namespace evdaro.AdditionalTimingLibrary.OptiExchange.Exchange
{
    public class MeetSettings
    {
        private Precision _precision;

        public Precision Precision { get { return _precision; } set { _precision = value; } }

    }
}
