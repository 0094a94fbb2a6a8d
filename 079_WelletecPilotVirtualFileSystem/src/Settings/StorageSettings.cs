using System.Linq;
using Welletec.Pilot.ProjectionsRepository;
using SystemSettingsKeys = Welletec.Pilot.Common.SystemSettingsKeys;

namespace Welletec.Pilot.VirtualFileSystem.Settings
{
    /// <summary>
    /// The drive's settings from the person's and the common Pilot settings.
    /// </summary>
    public class StorageSettings : IStorageSettings
    {
        private const int DefaultMaxLengthProjectFolderName = 40;

        private readonly ISettingsProvider _settingsProvider;

        private readonly IFileTypesStorage _fileTypesStorage;

        public StorageSettings(ISettingsProvider settingsProvider, IFileTypesStorage fileTypesStorage)
        {
            _settingsProvider = settingsProvider;
            _fileTypesStorage = fileTypesStorage;
        }

        /// <summary>
        /// No setting turns it on: an outdated file waits until its latest version is asked for.
        /// </summary>
        public bool IsAutoUpdateEnabled => false;

        /// <summary>
        /// The personal value wins over the common one; 40 when neither is a number.
        /// </summary>
        public int MaxLengthProjectFolderName
        {
            get
            {
                var value = _settingsProvider.GetSettingValue(SystemSettingsKeys.MaxLengthFolderNameProjectFeatureKey);
                var text = value?.Personal ?? value?.Common?.FirstOrDefault();
                return int.TryParse(text?.Trim(), out var length) && length > 0 ? length : DefaultMaxLengthProjectFolderName;
            }
        }

        public bool IsFileTypeProhibited(string extension)
        {
            return _fileTypesStorage.IsFileTypeProhibited(extension);
        }
    }
}
