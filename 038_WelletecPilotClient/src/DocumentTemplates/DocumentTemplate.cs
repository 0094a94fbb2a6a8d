/*
 * Wraps a template object and reads its template type id attribute once, at construction, into
 * TypeId.
 */
using Welletec.Pilot.ProjectionsRepository;
using System;

namespace Welletec.Pilot.Client.DocumentTemplates
{
    internal class DocumentTemplate
    {
        public DocumentTemplate(IObject template)
        {
            Template = template;
            TypeId = GetTypeId();
        }

        public IObject Template { get; private set; }

        public int? TypeId { get; private set; }

        private int? GetTypeId()
        {
            // TypeId is null when the attribute is absent; a present attribute holding null
            // converts to 0.
            if (Template.Attributes.TryGetValue("Document_template_type_id_0D8595C0-45CF-4C98-8AB2-EE5C9276DE3E", out var id))
                return Convert.ToInt32(id.Value);
            return null;
        }
    }
}
