using System;
using System.Globalization;

namespace ZenviNia
{
    internal static class ggBasic
    {
        private const string DateFormat = "yyyy-MM-dd";
        private const string DateTimeFormat = "yyyy-MM-dd@HHmm";

        /// <summary>
        /// Shows a message on the host's command line
        /// </summary>
        internal static void printMessage(string message)
        {
            Rhino.RhinoApp.WriteLine(message);
        }

        /// <summary>
        /// Writes a licence date: the date alone, or the date, '@' and the time as HHmm
        /// </summary>
        internal static string ggDateToString(DateTime date, bool withTime)
        {
            return date.ToString(withTime ? DateTimeFormat : DateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads a date written by ggDateToString; text it cannot read leaves the value as it was
        /// </summary>
        internal static bool parseSSIDate(string text, ref DateTime value)
        {
            DateTime parsed;
            if (!DateTime.TryParseExact(text, new[] { DateFormat, DateTimeFormat }, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out parsed))
                return false;
            value = parsed;
            return true;
        }
    }
}
