using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Drive letters for the virtual drive's subst mapping.
    /// </summary>
    public static class VirtualDriveTools
    {
        /// <summary>
        /// The folder above an absolute path on the drive; empty at the drive's root.
        /// </summary>
        public static string GetParentPath(string path)
        {
            return Path.GetDirectoryName(path) ?? string.Empty;
        }

        /// <summary>
        /// Letters no drive holds now, from Z down to D (A-C are left to floppies and the system).
        /// </summary>
        public static List<char> GetAllAvailableDriveLetters()
        {
            var used = new HashSet<char>(DriveInfo.GetDrives()
                .Select(x => x.Name)
                .Where(x => !string.IsNullOrEmpty(x))
                .Select(x => char.ToUpperInvariant(x[0])));
            var letters = new List<char>();
            for (var letter = 'Z'; letter >= 'D'; letter--)
            {
                if (!used.Contains(letter))
                    letters.Add(letter);
            }
            return letters;
        }

        /// <summary>
        /// The free letters, with the letter preferred in the settings first when it is free.
        /// </summary>
        public static List<char> GetDriveLettersToMount(ISettingsProvider settingsProvider)
        {
            var letters = GetAllAvailableDriveLetters();
            var preferable = GetPreferableLetter(settingsProvider);
            if (preferable != null && letters.Contains(preferable.Value))
            {
                letters.Remove(preferable.Value);
                letters.Insert(0, preferable.Value);
            }
            return letters;
        }

        private static char? GetPreferableLetter(ISettingsProvider settingsProvider)
        {
            if (settingsProvider == null)
                return null;

            var value = settingsProvider.GetSettingValue(SystemSettingsKeys.PilotStorageDriveLetter).FirstNotNull();
            // Only a single letter is a preference; "D:" or an empty value is none.
            if (string.IsNullOrEmpty(value) || value.Length > 1)
                return null;

            var letter = char.ToUpperInvariant(value[0]);
            if (letter < 'A' || letter > 'Z')
                return null;
            return letter;
        }
    }
}
