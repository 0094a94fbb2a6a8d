/*
 * Looks up template objects for an INType and reads or commits the always-show-template setting;
 * the internal observer adds a Load with a context wrapper and an Unload.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.DocumentTemplates
{
    interface IDocumentTemplatesObserver : IDocumentTemplatesProvider
    {
        void Load(IContextWrapper context);
        void Unload();
    }

    public interface IDocumentTemplatesProvider
    {
        IEnumerable<IObject> GetTemplates(INType type);
        bool AlwaysShowTemplate();
        void CommitAlwaysShowTemplateSettings(bool setting);
    }
}
