/*
 * A read-only description of a type: its id, name, title, sort order and kind, with file, deleted,
 * service, project and mountable flags, child type ids, attributes and icon, clonable to MType.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public interface INType : IClonableTo<MType>
    {
        int Id { get; }
        string Name { get; }
        string Title { get; }
        int Sort { get; }
        bool HasFiles { get; }
        TypeKind Kind { get; }
        bool IsDeleted { get; }
        bool IsService { get; }
        bool IsProject { get; }
        IReadOnlyList<int> Children { get; }
        IReadOnlyList<INAttribute> Attributes { get; }
        byte[] Icon { get; }
        bool IsMountable { get; }
    }
}
