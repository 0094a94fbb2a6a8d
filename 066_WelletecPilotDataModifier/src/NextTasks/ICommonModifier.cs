/*
 * Creates a DObject from an id, a parent id and a type id, or opens an existing object for editing
 * through a common builder.
 */
using System;

using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier.NextTasks.ChangeBuilders;

namespace Welletec.Pilot.DataModifier.NextTasks
{
    public interface ICommonModifier
    {
        DObject CreateObject(Guid id, Guid parentId, int typeId);

        ICommonChangeBuilder EditObject(Guid id);
    }
}
