// Stand-in for System.Management.ManagementDateTimeConverter (Mono's throws NotImplementedException): DMTF
// datetimes "yyyyMMddHHmmss.ffffff+UUU" (UUU = minutes east of UTC, '*' = field not given).
using System.Globalization;

namespace System.Management
{
    /// <summary>
    /// Converts between DMTF datetime strings and DateTime.
    /// </summary>
    public sealed class ManagementDateTimeConverter
    {
        private static readonly int[] Starts = { 0, 4, 6, 8, 10, 12, 15, 22 };
        private static readonly int[] Lengths = { 4, 2, 2, 2, 2, 2, 6, 3 };
        private static readonly int[] Defaults = { 1, 1, 1, 0, 0, 0, 0, 0 };

        private ManagementDateTimeConverter()
        {
        }

        /// <summary>
        /// Converts a DMTF datetime to local time.
        /// </summary>
        public static DateTime ToDateTime(string dmtfDate)
        {
            DateTime utc;
            if (!TryToUniversal(dmtfDate, out utc))
            {
                throw new ArgumentOutOfRangeException("dmtfDate");
            }
            return utc.ToLocalTime();
        }

        /// <summary>
        /// Converts a time to a DMTF datetime with the local UTC offset (a UTC time is made local first).
        /// </summary>
        public static string ToDmtfDateTime(DateTime date)
        {
            if (date.Kind == DateTimeKind.Utc)
            {
                date = date.ToLocalTime();
            }
            long minutes = (long)TimeZone.CurrentTimeZone.GetUtcOffset(date).TotalMinutes;
            return date.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + "."
                + (date.Ticks % TimeSpan.TicksPerSecond / 10).ToString("D6", CultureInfo.InvariantCulture)
                + (minutes < 0 ? "-" : "+") + Math.Abs(minutes).ToString("D3", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads a DMTF datetime as a UTC time; false when the text is no DMTF datetime.
        /// </summary>
        internal static bool TryToUniversal(string dmtf, out DateTime utc)
        {
            utc = DateTime.MinValue;
            if (dmtf == null || dmtf.Length != 25 || dmtf[14] != '.' || (dmtf[21] != '+' && dmtf[21] != '-'))
            {
                return false;
            }
            int[] fields = new int[8];
            for (int i = 0; i < 8; i++)
            {
                string text = dmtf.Substring(Starts[i], Lengths[i]);
                if (text.Trim('*').Length == 0)
                {
                    fields[i] = Defaults[i];
                }
                else if (!int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out fields[i]))
                {
                    return false;
                }
            }
            try
            {
                utc = new DateTime(fields[0], fields[1], fields[2], fields[3], fields[4], fields[5], DateTimeKind.Utc)
                    .AddTicks(fields[6] * 10L).AddMinutes(dmtf[21] == '+' ? -fields[7] : fields[7]);
                return true;
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }
        }
    }
}
