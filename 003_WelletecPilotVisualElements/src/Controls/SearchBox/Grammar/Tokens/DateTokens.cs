/*
 * Argument tokens for dates. Numeric dates are built from YearToken, MonthToken and DayToken, each
 * checked by DatePartTokenBase for exact digit count and range. Each part can end the date,
 * continue the list with a comma or start a range, and year and month can also lead to the next
 * part through a separator. Named periods come from a fixed set of aliases and allow the same
 * endings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    /// <summary>
    /// A date is written yyyy-MM-dd (month and day may be left out) or as a named period.
    /// </summary>
    public abstract class DatePartTokenBase : ArgumentToken
    {
        protected abstract int Digits { get; }

        protected abstract int Min { get; }

        protected abstract int Max { get; }

        /// <summary>
        /// Base check, then exact length, digits only and Min..Max. For a month, "05" passes, "5"
        /// fails on length and "13" fails on Max; a year needs four digits, and "0000" fails on
        /// Min. Each part is checked on its own, so the day range does not depend on the month.
        /// </summary>
        protected override bool ValidateAttributeValue(IPresetItem argumentValue)
        {
            var text = argumentValue?.DisplayValue;
            return base.ValidateAttributeValue(argumentValue)
                   && text != null && text.Length == Digits && text.All(char.IsDigit)
                   && int.Parse(text) >= Min && int.Parse(text) <= Max;
        }

        /// <summary>
        /// Built anew on each access, so subclasses Concat onto it without changing a shared list.
        /// </summary>
        protected static List<Type> EndOfDate => new List<Type>
        {
            typeof(DateArgumentEndToken),
            typeof(DateCommaToken),
            typeof(DateRangeToken)
        };
    }

    public class YearToken : DatePartTokenBase
    {
        protected override int Digits => 4;

        protected override int Min => 1;

        protected override int Max => 9999;

        public override string InvalidValueMessage => string.Format(Resources.DateYearArgumentTokenError, Value);

        protected override List<Type> ValidNextTypes => EndOfDate.Concat(new[] { typeof(YearMonthSeparatorToken) }).ToList();
    }

    public class MonthToken : DatePartTokenBase
    {
        protected override int Digits => 2;

        protected override int Min => 1;

        protected override int Max => 12;

        public override string InvalidValueMessage => string.Format(Resources.DateMonthArgumentTokenError, Value);

        protected override List<Type> ValidNextTypes => EndOfDate.Concat(new[] { typeof(MonthDaySeparatorToken) }).ToList();
    }

    public class DayToken : DatePartTokenBase
    {
        protected override int Digits => 2;

        protected override int Min => 1;

        protected override int Max => 31;

        public override string InvalidValueMessage => string.Format(Resources.DateDateArgumentTokenError, Value);

        protected override List<Type> ValidNextTypes => EndOfDate;
    }

    /// <summary>
    /// A named period (today, this week, ...), picked from the periods the context offers.
    /// </summary>
    public class DateTextArgumentToken : ArgumentToken
    {
        /// <summary>
        /// Alias strings of the named periods, taken from SearchTokenAliases rather than Resources.
        /// </summary>
        public static readonly string Today = SearchTokenAliases.TodayAlias;
        public static readonly string Yesterday = SearchTokenAliases.YesterdayAlias;
        public static readonly string ThisWeek = SearchTokenAliases.ThisWeekAlias;
        public static readonly string LastWeek = SearchTokenAliases.LastWeekAlias;
        public static readonly string ThisMonth = SearchTokenAliases.ThisMonthAlias;
        public static readonly string LastMonth = SearchTokenAliases.LastMonthAlias;
        public static readonly string ThisYear = SearchTokenAliases.ThisYearAlias;
        public static readonly string LastYear = SearchTokenAliases.LastYearAlias;

        public override bool AllowCustomValues => false;

        public override string InvalidValueMessage => string.Format(Resources.DateTextArgumentTokenError, Value);

        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(DateArgumentEndToken),
            typeof(DateCommaToken),
            typeof(DateRangeToken)
        };
    }
}
