/*
 * Truncates numbers toward zero to a given number of decimals and returns the result as a double.
 * Ints and longs come back unchanged, and unsupported types give 0.
 */
using Scriban.Functions;
using System;

namespace evdaro.Scriban.Functions
{
    public class MathFunctions : global::Scriban.Functions.MathFunctions
    {
        public static double Trim(object value, int precision = 0)
        {
            int m = (int)Math.Pow(10, precision);

            if (precision == 0)
            {
                if (value is int ii) return ii;
                if (value is long ll) return ll;
                if (value is double dd) return (int)dd;
                if (value is decimal mm) return (int)mm;
            }
            else
            {
                if (value is int ii) return ii;
                if (value is long ll) return ll;
                // Scales by 10^precision, cuts off the fraction with an Int32 cast, and scales
                // back. For example, 3.14159 with precision 2 gives (int)314.159 = 314, then 3.14.
                // The double goes through decimal before the multiplication.
                if (value is double dd) return (Int32)((decimal)dd * m) / (double)m;
                if (value is decimal mm) return (Int32)(mm * m) / (double)m;
            }

            return 0;
        }
    }
}
