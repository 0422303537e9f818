using System.Globalization;

namespace System.Web.Script.Serialization
{
    /// <summary>
    /// Provides round-trip numeric formatting for JSON serialization: a short
    /// precision is tried first and kept if it re-parses to exactly the original
    /// value, otherwise the full round-trip precision is used.
    /// </summary>
    internal static class FrameworkNumberFormat
    {
        /// <summary>
        /// NaN never equals itself, so the re-parse check below could not accept it, and infinities
        /// are written the same way.
        /// </summary>
        internal static string DoubleRoundTrip(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return value.ToString(CultureInfo.InvariantCulture);
            }
            // Negative zero also compares equal to 0, so both zeros are written as "0".
            if (value == 0) return "0";
            // Fifteen digits avoid noise such as 0.1 turning into 0.10000000000000001. G17 is used
            // only when the shorter text parses back to a different double.
            string s = value.ToString("G15", CultureInfo.InvariantCulture);
            double parsed;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed) && parsed == value)
            {
                return s;
            }
            return value.ToString("G17", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Single-precision counterpart: G7 is tried first and G9 is the fallback.
        /// </summary>
        internal static string SingleRoundTrip(float value)
        {
            if (float.IsNaN(value) || float.IsInfinity(value))
            {
                return value.ToString(CultureInfo.InvariantCulture);
            }
            if (value == 0) return "0";
            string s = value.ToString("G7", CultureInfo.InvariantCulture);
            float parsed;
            if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed) && parsed == value)
            {
                return s;
            }
            return value.ToString("G9", CultureInfo.InvariantCulture);
        }
    }
}
