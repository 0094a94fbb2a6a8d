/*
 * Checks once whether any metadata type title contains a Cyrillic letter, and GetTitle then
 * returns the Cyrillic or the Latin string to match.
 */
using Welletec.Pilot.DataClasses;
using System.Linq;
using System.Text.RegularExpressions;

namespace Welletec.Pilot.Core.UpdateScripts.Tools
{
    public class CyrillicHelper
    {
        public CyrillicHelper(DMetadata metadata)
        {
            IsCyrillic = metadata.Types.Any(x => GetIsCyrillic(x.Title));
        }

        public bool IsCyrillic { get; }

        public string GetTitle(string latName, string cyrName)
        {
            return IsCyrillic ? cyrName : latName;
        }

        private bool GetIsCyrillic(string text)
        {
            // A single Cyrillic character anywhere in the title is enough to match; a null title
            // makes Regex.IsMatch throw ArgumentNullException.
            return Regex.IsMatch(text, "\\p{IsCyrillic}");
        }
    }
}
