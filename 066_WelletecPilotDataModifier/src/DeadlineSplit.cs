/*
 * Holds two TimeSpan values and converts them to and from one text form that joins them with an
 * asterisk. ToString writes that form and Parse reads it back; the private constructor leaves
 * Parse as the only way to get an instance.
 */
using System;

namespace Welletec.Pilot.DataModifier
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
            return $"{split}*{timeZoneSplit}";
        }

        /// <summary>
        /// Returns null rather than throwing for empty text, for any count of asterisks other than
        /// one, or for a part that is not a TimeSpan; "09:00:00*03:00:00" gives Split of 9 hours
        /// and TimeZoneSplit of 3 hours.
        /// </summary>
        public static DeadlineSplit Parse(string splitStr)
        {
            if (string.IsNullOrEmpty(splitStr)) return null;

            var split = splitStr.Split('*');
            if (split.Length != 2) return null;
            if (!TimeSpan.TryParse(split[0], out var splitValue))
                return null;
            if (!TimeSpan.TryParse(split[1], out var timeZoneSplitValue))
                return null;

            return new DeadlineSplit(splitValue, timeZoneSplitValue);
        }
    }
}
