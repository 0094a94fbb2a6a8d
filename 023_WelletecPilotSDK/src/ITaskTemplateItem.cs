/*
 * Forms a template tree. Each item carries a type id, attributes and attachment ids, and its
 * children are items of the same interface.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.SDK
{
    public interface ITaskTemplateItem
    {
        int TypeId { get; }
        IEnumerable<ITaskTemplateItem> Children { get; }
        IDictionary<string, object> Attributes { get; }
        IEnumerable<Guid> Attachments { get; }
    }
}
