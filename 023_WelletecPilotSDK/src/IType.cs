/*
 * Describes an object type. Child types are held as int ids, while DisplayAttributes is a plain
 * sequence next to the read-only Attributes collection. SvgIcon holds raw icon bytes.
 * Configuration is a string that ITypeConfigurationParser can read, and StateMachineId refers to
 * an IUserStateMachine by Guid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.SDK
{
    public interface IType
    {
        int Id { get; }
        string Name { get; }
        string Title { get; }
        int Sort { get; }
        bool HasFiles { get; }
        ReadOnlyCollection<int> Children { get; }
        ReadOnlyCollection<IAttribute> Attributes { get; }
        IEnumerable<IAttribute> DisplayAttributes { get; }
        byte[] SvgIcon { get; }
        bool IsMountable { get; }
        TypeKind Kind { get; }
        bool IsDeleted { get; }
        bool IsService { get; }
        bool IsProject { get; }
        bool IsVisibleOnStorage { get; }
        string Configuration { get; }
        Guid StateMachineId { get; }
    }
}
