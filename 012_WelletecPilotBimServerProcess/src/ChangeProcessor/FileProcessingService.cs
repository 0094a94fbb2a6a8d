/*
 * Decides whether a changed object's files should be processed, based on a shared processing mode
 * and on which files changed. The constructor subscribes to the global BIM settings object and
 * loads its mode. Notify reloads the mode whenever that object changes, and Dispose removes the
 * subscription. CanProcessChange uses the mode, while IsRuleRelatedFilesChanged compares the old
 * and new file snapshots against a processing rule. SettingsSerializer reads the common settings
 * from an XML string attribute.
 */
using Welletec.Pilot.BimConverters.Core;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.BimUtils.SettingsData;
using Welletec.Pilot.BimUtils.Tools;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System;
using System.Linq;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.BimServer.Process.ChangeProcessor
{
    internal class FileProcessingService : IFileProcessingService, IDisposable, IObjectChangeListener
    {
        /// <summary>
        /// Not readonly, because Notify replaces it when the settings object changes.
        /// </summary>
        private SourceFilesProcessingType _sourceFilesProcessingType;
        private readonly IDataSource _dataSource;
        public FileProcessingService(IDataSource dataSource)
        {
            _dataSource = dataSource;

            // The subscription is made before the first load, so later edits to the settings
            // object reach Notify.
            _dataSource.Subscribe(new[] { BimGlobalSettings.SettingsObjectId }, this);
            var commonSettings = this.LoadCommonSettings(BimGlobalSettings.SettingsObjectId);
            // Falls back to Manual when the settings object is absent.
            _sourceFilesProcessingType = commonSettings?.SourceFilesProcessingType ?? SourceFilesProcessingType.Manual;
        }

        /// <summary>
        /// In Automatic mode every change is processed; otherwise only objects whose
        /// "pilot_bim_file_auto_processing" attribute equals 1, and a missing attribute means no
        /// processing.
        /// </summary>
        public bool CanProcessChange(INChange change)
        {
            if (_sourceFilesProcessingType == SourceFilesProcessingType.Automatic)
                return true;

            const string pilotBimFileAutoProcess = "pilot_bim_file_auto_processing";
            // Reads the flag from the new object's attributes, so a flag set in this very change
            // counts.
            var value = DictionaryExtensions.GetValueOrDefault(change.New.Attributes, pilotBimFileAutoProcess);
            if (value == null)
                return false;
            return value.IntValue == 1;
        }

        public bool IsRuleRelatedFilesChanged(INChange change, DRule fileProcessingRule)
        {
            // A Create rule ignores objects that already had files before the change.
            if (change.Old != null && change.Old.ActualFileSnapshot.Files.Any() && fileProcessingRule.ChangeType == ChangeType.Create) return false;

            // An Update rule needs files before the change, so a missing old object or an empty
            // old snapshot rules it out.
            if ((change.Old == null || !change.Old.ActualFileSnapshot.Files.Any()) && 
                fileProcessingRule.ChangeType == ChangeType.Update) return false;

            // A newly created object matches as soon as any of its files fits the rule.
            if (change.Old == null && change.New.ActualFileSnapshot.Files.Any(f => f.IsRuleFile(fileProcessingRule)))
            {
                return true;
            }

            // Identical snapshots mean no file changed. A new object with no rule file also stops
            // here.
            if (change.Old == null || change.Old.ActualFileSnapshot.Files.SequenceEqual(change.New.ActualFileSnapshot.Files)) return false;

            // A matching file counts only if it is absent from the old snapshot. For example, old
            // {a} and new {a, b} qualifies only if b fits the rule.
            foreach (var file in change.New.ActualFileSnapshot.Files)
            {
                if (file.IsRuleFile(fileProcessingRule) && !change.Old.ActualFileSnapshot.Files.Contains(file))
                {
                    return true;
                }
            }
            return false;
        }

        public void Notify(IEnumerable<Guid> ids)
        {
            foreach (var id in ids)
            {
                // Ids other than the global settings object are skipped.
                if (id != BimGlobalSettings.SettingsObjectId) continue;
                var commonSettings = this.LoadCommonSettings(id);

                // Missing settings fall back to Manual, as in the constructor.
                _sourceFilesProcessingType = commonSettings?.SourceFilesProcessingType ?? SourceFilesProcessingType.Manual;
            }
        }

        public void Dispose()
        {
            _dataSource.Unsubscribe(new[] { BimGlobalSettings.SettingsObjectId }, this);
        }
        private CommonSettings LoadCommonSettings(Guid id)
        {
            var settingsObject = _dataSource.GetObject(id);
            if (settingsObject == null)
                return null;
            var serializer = new SettingsSerializer();
            var settingsSource = settingsObject.Attributes["bim_common_settings"].StrValue;
            return serializer.DeserializeCommon(settingsSource);
        }
    }

    internal class SettingsSerializer
    {
        public CommonSettings DeserializeCommon(string source)
        {
            // The stored string is encoded as UTF-8 bytes so the XmlSerializer can read it from a
            // stream.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(source)))
            {
                return (CommonSettings)CommonSettings.Serializer.Deserialize(stream);
            }
        }

        public string Serialize(CommonSettings settings)
        {
            return CommonSettings.Serializer.SerializeToString(settings);
        }
    }
}
