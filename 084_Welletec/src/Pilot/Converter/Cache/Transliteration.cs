using System.Collections.Generic;
using System.Text;

namespace Welletec.Pilot.Converter.Cache
{
    /// <summary>
    /// Russian names written in Latin letters, for the PDM names the converter's dictionaries hold
    /// no fixed English name for. Each Cyrillic letter becomes its Latin form (the letters of the
    /// Russian passport's romanization, ICAO Doc 9303); a capital stays capital, every other
    /// character is kept as it is.
    /// </summary>
    public static class Transliteration
    {
        private static readonly Dictionary<char, string> _letters = new Dictionary<char, string>
        {
            ['а'] = "a", ['б'] = "b", ['в'] = "v", ['г'] = "g", ['д'] = "d", ['е'] = "e", ['ё'] = "e",
            ['ж'] = "zh", ['з'] = "z", ['и'] = "i", ['й'] = "i", ['к'] = "k", ['л'] = "l", ['м'] = "m",
            ['н'] = "n", ['о'] = "o", ['п'] = "p", ['р'] = "r", ['с'] = "s", ['т'] = "t", ['у'] = "u",
            ['ф'] = "f", ['х'] = "kh", ['ц'] = "ts", ['ч'] = "ch", ['ш'] = "sh", ['щ'] = "shch",
            ['ъ'] = "ie", ['ы'] = "y", ['ь'] = "", ['э'] = "e", ['ю'] = "iu", ['я'] = "ia",
        };

        public static string Front(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            var result = new StringBuilder(text.Length);
            foreach (var c in text)
            {
                var lower = char.ToLowerInvariant(c);
                if (!_letters.TryGetValue(lower, out var latin))
                {
                    result.Append(c);
                    continue;
                }

                if (c != lower && latin.Length > 0)
                    latin = char.ToUpperInvariant(latin[0]) + latin.Substring(1);
                result.Append(latin);
            }

            return result.ToString();
        }
    }
}
