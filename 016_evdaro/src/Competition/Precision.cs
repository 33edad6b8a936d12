using System;
using System.ComponentModel;
using System.Globalization;

namespace evdaro.Competition
{
    /// <summary>
    /// Resolution of a time, from whole seconds (0) to ten-thousandths (4). The order matters:
    /// Time compares precisions with &gt; and &lt;. The other names are aliases callers use.
    /// </summary>
    public enum Precision
    {
        p1_1 = 0,
        p1_10 = 1,
        p1_100 = 2,
        p1_1000 = 3,
        p1_10000 = 4,

        Second = p1_1,
        Seconds = p1_1,
        p0_1 = p1_10,
        p0_01 = p1_100,
        Hundreds = p1_100,
        Hundredths = p1_100,
        Centisecond = p1_100,
        TwoDecimals = p1_100,
        Millisecond = p1_1000,
        Milliseconds = p1_1000,
        MilliSeconds = p1_1000,
        _1000S = p1_1000,
        TenThousands = p1_10000,
        TenThousandths = p1_10000,
        MicroSecond = p1_10000,
        TimyPrecision = p1_10000,
        EtFormat = p1_10000,
    }

    public enum RoundingMode
    {
        Round,
        Trim,
        RoundDown,
        RoundUp,

        Truncated = Trim,
        Floor = RoundDown,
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
