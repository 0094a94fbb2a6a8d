using System;
using System.Collections.Concurrent;
using Welletec.Pilot.Client.Common.ObjectsWatcher;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using SettingsFeatures = Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings.SettingsFeatures;

namespace Welletec.Pilot.Client.DocumentTemplates
{
    /// <summary>
    /// The context's start, which DocumentTemplatesObserver.Load calls: it watches the document
    /// templates root for templates, walking into template folders, and follows the personal
    /// "always show templates" setting.
    /// </summary>
    partial class DocumentTemplatesObserverContext
    {
        private const string TemplateTypeName = "Document_template_89B9E233-A6F9-4B9C-B970-55B3B3A77CED";
        private const string TemplateFolderTypeName = "Document_template_folder_793D0CE8-65E6-484E-AAF9-7E095AF9DBD2";

        public DocumentTemplatesObserverContext(Guid rootId,
            IProjectionsRepository repository,
            IConnectionListener connectionListener,
            IContextThreadDispatcher dispatcher,
            ISettingsProvider settingsProvider)
            : base(rootId, new[] { TemplateTypeName }, new[] { TemplateFolderTypeName }, repository, connectionListener, dispatcher)
        {
            _templates = new ConcurrentDictionary<Guid, DocumentTemplate>();
            _settingsProvider = settingsProvider;
            var key = SettingsFeatures.DefaultSettingsFeatures.AlwaysShowTemplatesFeatureKey;
            _settingsProvider.Subscribe(key, this);
            Notify(key, _settingsProvider.GetSettingValue(key));
            // Init runs last: the handlers it may trigger fill _templates.
            Init();
        }
    }
}
