using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Serialization;

namespace evdaro.Competition
{
    /// <summary>
    /// Resolution of a time, from whole seconds (0) to ten-thousandths (4). The order matters:
    /// Time compares precisions with &gt; and &lt;. The other names are aliases callers use; the
    /// settings files store the first five names only.
    /// </summary>
    public enum Precision
    {
        p1_1 = 0,
        p1_10 = 1,
        p1_100 = 2,
        p1_1000 = 3,
        p1_10000 = 4,

        [XmlIgnore] Second = p1_1,
        [XmlIgnore] Seconds = p1_1,
        [XmlIgnore] p0_1 = p1_10,
        [XmlIgnore] p0_01 = p1_100,
        [XmlIgnore] Hundreds = p1_100,
        [XmlIgnore] Hundredths = p1_100,
        [XmlIgnore] Centisecond = p1_100,
        [XmlIgnore] TwoDecimals = p1_100,
        [XmlIgnore] Millisecond = p1_1000,
        [XmlIgnore] Milliseconds = p1_1000,
        [XmlIgnore] MilliSeconds = p1_1000,
        [XmlIgnore] _1000S = p1_1000,
        [XmlIgnore] TenThousands = p1_10000,
        [XmlIgnore] TenThousandths = p1_10000,
        [XmlIgnore] MicroSecond = p1_10000,
        [XmlIgnore] TimyPrecision = p1_10000,
        [XmlIgnore] EtFormat = p1_10000,
    }

    public enum RoundingMode
    {
        Round,
        Trim,
        RoundDown,
        RoundUp,

        [XmlIgnore] Truncated = Trim,
        [XmlIgnore] Floor = RoundDown,
    }

    /// <summary>
    /// Lets a Time be edited as text in a property grid and stored by the XML settings.
    /// </summary>
    public class TimeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            return text != null ? new Time(text, true) : base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            return destinationType == typeof(string) && value is Time ? value.ToString() : base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
