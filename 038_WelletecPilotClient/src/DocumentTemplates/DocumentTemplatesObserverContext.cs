/*
 * Keeps an in-memory map of document templates keyed by object id, which the watcher base class
 * updates through HandleAdded, HandleUpdated and HandleRemoved, and answers lookups by type from
 * it. It also mirrors the always-show-templates personal setting: Notify caches the value when
 * that key is reported, and CommitAlwaysShowTemplateSettings writes it through the settings
 * provider.
 */
using Welletec.Pilot.Client.Common.ObjectsWatcher;
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings;
using SettingsFeatures = Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings.SettingsFeatures;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Client.DocumentTemplates
{
    partial class DocumentTemplatesObserverContext : ObjectsWatcher, IDocumentTemplatesProvider, ISettingsListener
    {
        /// <summary>
        /// Values returns a snapshot, so GetTemplates can enumerate while the handlers add or
        /// remove entries.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, DocumentTemplate> _templates;
        private readonly ISettingsProvider _settingsProvider;
        private bool _alwaysShowTemplateSetting;

        protected override void HandleAdded(IObject obj)
        {
            // Indexer assignment adds or replaces, so a repeated add for the same id keeps only
            // the latest template.
            _templates[obj.Id] = CreateTemplate(obj);
        }

        private DocumentTemplate CreateTemplate(IObject obj)
        {
            return new DocumentTemplate(obj);
        }

        protected override void HandleUpdated(IObject obj)
        {
            _templates[obj.Id] = CreateTemplate(obj);
        }

        protected override void HandleRemoved(Guid id)
        {
            DocumentTemplate template;
            // Removing an id that is not present does nothing.
            _templates.TryRemove(id, out template);
        }

        public IEnumerable<IObject> GetTemplates(INType type)
        {
            // Filtering is deferred, so the templates are read when the caller enumerates, not
            // when this method returns.
            return _templates.Values.Where(x => x.TypeId == type.Id).Select(x => x.Template);
        }

        public bool AlwaysShowTemplate()
        {
            return _alwaysShowTemplateSetting;
        }

        /// <summary>
        /// Only writes the setting; _alwaysShowTemplateSetting changes when Notify later reports
        /// the key.
        /// </summary>
        public void CommitAlwaysShowTemplateSettings(bool setting)
        {
            _settingsProvider.ChangePersonalSettingValue(SettingsFeatures.DefaultSettingsFeatures.AlwaysShowTemplatesFeatureKey, setting.ToString());
        }

        public void Notify(string key, ISettingValue value)
        {
            if (key != SettingsFeatures.DefaultSettingsFeatures.AlwaysShowTemplatesFeatureKey)
                return;

            // Expects bool.ToString text; a value that does not parse sets the field to false.
            bool.TryParse(value.Personal, out _alwaysShowTemplateSetting);
        }
    }
}
