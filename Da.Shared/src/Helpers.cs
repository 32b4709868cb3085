using System;

namespace Da.Shared
{
    public static partial class Helpers
    {
        /// <summary>The time of day on a 24-hour clock: 8:00, 16:30.</summary>
        public static string getNiceTimeString(DateTime dt) => dt.ToString("H:mm");

        /// <summary>A date and time as rich text: the weekday, the date (strong) and the time, "Mon, 8-Jan 8:00".</summary>
        public static TextFragment[] getNiceDateTimeFragments(DateTime dt) => new[]
        {
            new TextFragment(dt.ToString("ddd, "), TextFragmentEmphasis.Medium),
            new TextFragment(dt.ToString("d-MMM "), TextFragmentEmphasis.Strong),
            new TextFragment(getNiceTimeString(dt), TextFragmentEmphasis.None)
        };

        /// <summary>A date as P6 shows it: "01-Feb-24", with the time where it is not midnight, "01-Feb-24 16:00".</summary>
        public static string getP6DateOrDateTimeString(DateTime dt) =>
            dt.TimeOfDay == TimeSpan.Zero ? dt.ToString("dd-MMM-yy") : dt.ToString("dd-MMM-yy HH:mm");
    }
}
