/*
 * Read-only definition of an attribute, covering its name, title, value type, display layout,
 * obligation and uniqueness rule, and clonable into an MAttribute.
 */
using System.Security.Permissions;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public interface INAttribute : IClonableTo<MAttribute>
    {
        string Name { get; }
        string Title { get; }
        bool Obligatory { get; }
        int DisplaySortOrder { get; }
        bool ShowInTree { get; }
        bool IsService { get; }
        string Configuration { get; }
        MAttrType Type { get; }
        int DisplayHeight { get; }
        bool InGroup { get; }
        AttributeUniquenessType UniquenessType { get; }
    }
}
