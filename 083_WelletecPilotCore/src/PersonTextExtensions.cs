using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public static class PersonTextExtensions
    {
        /// <summary>
        /// Whether the person's display name or login holds the text, ignoring case (the names a
        /// person is found by in the org-unit pickers).
        /// </summary>
        public static bool ContainsText(this INPerson person, string text)
        {
            if (string.IsNullOrEmpty(text))
                return true;
            return Contains(person.DisplayName, text) || Contains(person.Login, text);
        }

        private static bool Contains(string value, string text)
        {
            return value != null && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) != -1;
        }
    }
}
