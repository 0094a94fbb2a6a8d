/*
 * Decides once, from the metadata's type titles, whether titles are written in Cyrillic, and then
 * picks between a Latin and a Cyrillic title. A single type title containing any Cyrillic letter
 * is enough to choose Cyrillic.
 */
using Welletec.Pilot.DataClasses;
using System.Linq;
using System.Text.RegularExpressions;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class CyrillicHelper
    {
        public CyrillicHelper(DMetadata metadata)
        {
            IsCyrillic = metadata.Types.Any(x => GetIsCyrillic(x.Title));
        }

        public bool IsCyrillic { get; }

        public string GetTitle(string latName, string cyrName)
        {
            if (!IsCyrillic)
            {
                return latName;
            }
            return cyrName;
        }

        private bool GetIsCyrillic(string str)
        {
            return Regex.IsMatch(str, @"\p{IsCyrillic}");
        }
    }
}
