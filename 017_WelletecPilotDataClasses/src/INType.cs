/*
 * Object type metadata: numeric id, name and title, configuration, sort key, kind, deletion,
 * service, project, mount and visibility flags, child type ids, attribute list, icon bytes and the
 * id of its state machine; Clone gives an MType.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses
{
    public interface INType : IClonableTo<MType>
    {
        int Id { get; }
        string Name { get; }
        string Title { get; }

        string Configuration { get; }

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

        bool IsVisibleOnStorage { get; }

        Guid StateMachineId { get; }
    }
}
