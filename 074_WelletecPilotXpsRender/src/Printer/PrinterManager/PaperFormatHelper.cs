using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;

namespace Welletec.Pilot.XpsRender.Printer.PrinterManager
{
    /// <summary>
    /// Paper formats as a printer driver reports them: whether its list of media sizes can be used
    /// and which known media size a driver's paper name ("A4", "Letter") stands for.
    /// </summary>
    public static class PaperFormatHelper
    {
        private static readonly string[] NamePrefixes = { "", "ISO", "NorthAmerica", "JIS", "JapanChou", "JapanKaku", "PRC", "Roll" };

        /// <summary>
        /// A usable list holds at least one known media size with both dimensions.
        /// </summary>
        public static bool IsValid(IEnumerable<PageMediaSize> sizes)
        {
            return sizes != null && sizes.Any(s => s != null
                                                   && s.PageMediaSizeName.HasValue
                                                   && s.PageMediaSizeName.Value != PageMediaSizeName.Unknown
                                                   && s.Width.HasValue && s.Height.HasValue
                                                   && s.Width.Value > 0 && s.Height.Value > 0);
        }

        /// <summary>
        /// The known media size a paper name stands for, by the name itself or with its family
        /// prefix (A4 is ISOA4, Letter is NorthAmericaLetter), case, spaces and dashes aside;
        /// 0 (Unknown) for any other name.
        /// </summary>
        public static PageMediaSizeName GetPageMediaSizeName(string paperName)
        {
            if (string.IsNullOrWhiteSpace(paperName))
                return PageMediaSizeName.Unknown;
            var name = new string(paperName.Where(char.IsLetterOrDigit).ToArray());
            // A bare number would parse as the enum's value, not as a name.
            if (name.Length == 0 || name.All(char.IsDigit))
                return PageMediaSizeName.Unknown;
            foreach (var prefix in NamePrefixes)
            {
                PageMediaSizeName result;
                if (Enum.TryParse(prefix + name, true, out result) && Enum.IsDefined(typeof(PageMediaSizeName), result))
                    return result;
            }
            return PageMediaSizeName.Unknown;
        }
    }
}
