/*
 * Gives callers one long-lived provider of document templates and of the always-show-templates
 * setting, and passes every query to a DocumentTemplatesObserverContext. Load disposes any
 * previous context and builds a new one from the given context's repository, its settings provider
 * and a connection listener tied to the dispatcher.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Common.ObjectsWatcher;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.DocumentTemplates
{
    class DocumentTemplatesObserver : IDocumentTemplatesObserver, IDocumentTemplatesProvider
    {
        private readonly IContextThreadDispatcher _dispatcher;
        private DocumentTemplatesObserverContext _context;

        public DocumentTemplatesObserver(IContextThreadDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// Load must run first; until then _context is null, and this method and the two after it
        /// throw.
        /// </summary>
        public IEnumerable<IObject> GetTemplates(INType type)
        {
            return _context.GetTemplates(type);
        }

        public bool AlwaysShowTemplate()
        {
            return _context.AlwaysShowTemplate();
        }

        public void CommitAlwaysShowTemplateSettings(bool setting)
        {
            _context.CommitAlwaysShowTemplateSettings(setting);
        }

        public void Load(IContextWrapper context)
        {
            Unload();

            var repository = context.GetRepository();
            var settingsProvider = context.GetSettingsProvider();
            var connection = context.GetConnectionListener(_dispatcher);

            _context = new DocumentTemplatesObserverContext(DObject.DocumentTemplateRootId, repository, connection, _dispatcher, settingsProvider);
        }

        public void Unload()
        {
            _context?.Dispose();
        }
    }
}
