/*
 * Pairs two TimeSpans stored as text joined by an asterisk; because the constructor is private,
 * Parse is the only way to build one, and ToString writes the matching format.
 */
using System;

namespace Welletec.Pilot.Core.WorkFlow
{
    public class DeadlineSplit
    {
        private DeadlineSplit(TimeSpan split, TimeSpan timeZoneSplit)
        {
            Split = split;
            TimeZoneSplit = timeZoneSplit;
        }

        public TimeSpan Split { get; }
        public TimeSpan TimeZoneSplit { get; }

        public static string ToString(TimeSpan split, TimeSpan timeZoneSplit)
        {
            return string.Format("{0}*{1}", split, timeZoneSplit);
        }

        /// <summary>
        /// Returns null instead of throwing for null, empty, a part count other than two or an
        /// unparsable part; "1.02:00:00*03:00:00" gives a Split of 1 day 2 hours and a
        /// TimeZoneSplit of 3 hours.
        /// </summary>
        public static DeadlineSplit Parse(string splitStr)
        {
            if (string.IsNullOrEmpty(splitStr))
            {
                return null;
            }

            var arr = splitStr.Split('*');
            if (arr.Length != 2)
            {
                return null;
            }

            TimeSpan split;
            if (!TimeSpan.TryParse(arr[0], out split))
            {
                return null;
            }

            TimeSpan timeZoneSplit;
            if (!TimeSpan.TryParse(arr[1], out timeZoneSplit))
            {
                return null;
            }

            return new DeadlineSplit(split, timeZoneSplit);
        }
    }
}
