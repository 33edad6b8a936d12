/*
 * Holds the on/off switch and URL template for each of the two HTTP calls HttpExchange makes,
 * shown as expandable entries in a property editor.
 */
using evdaro.Settings;
using System.ComponentModel;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    [TypeConverter(typeof(ExpandableConverter<HttpExchangeSettings>))]
    public class HttpExchangeSettings
    {
        /// <summary>
        /// {HeatId} and {TimeOfDay} are placeholders that HttpExchange replaces with URL-encoded
        /// values before each request.
        /// </summary>
        public HttpCallExchangeSettings HeatStart { get; set; } = new HttpCallExchangeSettings
        {
            Url = "https://localhost/heatstarted/{HeatId}/{TimeOfDay}"
        };

        public HttpCallExchangeSettings HeatResults { get; set; } = new HttpCallExchangeSettings
        {
            Url = "https://localhost/results/{HeatId}"
        };
    }

    [TypeConverter(typeof(ExpandableConverter<HttpCallExchangeSettings>))]
    public class HttpCallExchangeSettings
    {
        /// <summary>
        /// Off by default, so no request is made until enabled.
        /// </summary>
        public bool Enabled { get; set; } = false;
        public string Url { get; set; }

        public override string ToString()
        {
            if (!Enabled) return Localization.Strings.Off;
            return Localization.Strings.On;
        }
    }
}
