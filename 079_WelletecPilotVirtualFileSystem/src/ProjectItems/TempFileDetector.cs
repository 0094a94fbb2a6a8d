using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    /// <summary>
    /// Tells an editor's temporary or backup file by its name: the known patterns (".bak", "tmp",
    /// "dwl" or '~', '#', '$' in the extension, "~$" in front, "thumbs.db", Revit and Excel backups),
    /// and the masks of the temp file masks setting, common and personal ("*.swp;.~lock.*#", separated by ';').
    /// </summary>
    public class TempFileDetector : ITempFileDetector
    {
        private readonly ISettingsProvider _settingsProvider;

        public TempFileDetector(ISettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
        }

        public bool IsTempFile(string name)
        {
            return IsHardcodedTempFileName(name) || !string.IsNullOrEmpty(name) && MatchesMasks(name.ToLowerInvariant());
        }

        /// <summary>
        /// The known patterns only, without the masks of the setting.
        /// </summary>
        public static bool IsHardcodedTempFileName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;
            name = name.ToLowerInvariant();
            var ext = Path.GetExtension(name);
            return ext == ".bak"
                   || ext.Contains("tmp")
                   || ext.Contains("dwl")
                   || ext.IndexOfAny(new[] { '~', '#', '$' }) != -1
                   || ext == ".pdnsave" || ext == ".pdnbak"
                   || name == "thumbs.db"
                   || name.StartsWith("~$")
                   || name.StartsWith("atmp") && ext.Length == 0
                   || ext.Length == 0 && Regex.IsMatch(name, "^[0-9a-f]{8}$")
                   || ext.Contains("rvt") && Regex.IsMatch(name, @"\.\d+\.rvt$");
        }

        private bool MatchesMasks(string name)
        {
            var value = _settingsProvider?.GetSettingValue(SystemSettingsKeys.TempFileMasksFeatureKey);
            if (value == null)
                return false;
            var masks = string.Join(";", new[] { value.Personal }.Concat(value.Common ?? Array.Empty<string>()).Where(x => x != null));
            return masks.Split(new[] { ';', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim().ToLowerInvariant())
                .Where(x => x.Length > 0)
                .Any(mask => Regex.IsMatch(name, "^" + Regex.Escape(mask).Replace("\\*", ".*").Replace("\\?", ".") + "$"));
        }
    }
}
