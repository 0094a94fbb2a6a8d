/*
 * Decides once whether the metadata uses Cyrillic type titles and then picks the Latin or the
 * Cyrillic form of a title to match.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class CyrillicHelper
    {
        public CyrillicHelper(DMetadata metadata)
        {
            // This is true if any type title contains a Cyrillic letter. For example, "Документ"
            // gives true and "Document" gives false, and metadata with no types gives false.
            IsCyrillic = metadata.Types.Any(x => GetIsCyrillic(x.Title));
        }

        public bool IsCyrillic { get; }

        public string GetTitle(string latName, string cyrName) =>
            IsCyrillic
                ? cyrName
                : latName;

        bool GetIsCyrillic(string text) =>
            Regex.IsMatch(text, @"\p{IsCyrillic}");
    }
}
