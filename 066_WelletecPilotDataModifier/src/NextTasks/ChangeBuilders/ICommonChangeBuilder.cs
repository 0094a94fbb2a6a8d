/*
 * Fluent contract shared by the task, stage and workflow builders for editing the object named by
 * Id: its attributes, parent, children, relations and attachments. GetNewObject returns the
 * resulting INObject, and AnyChanges reports whether anything was recorded. Mutators return
 * ICommonChangeBuilder, so a chain started on a derived builder loses its derived type after
 * calling one.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier.NextTasks.ChangeBuilders
{
    /// <summary>
    /// Applies changes & builds commit object for next task modifier.
    /// </summary>
    public interface ICommonChangeBuilder : IChangeHost
    {
        Guid Id { get; }

        ICommonChangeBuilder SetAttribute(string name, DValue value);

        ICommonChangeBuilder SetAttributes(IEnumerable<KeyValuePair<string, DValue>> attributes);

        ICommonChangeBuilder RemoveAttribute(string name);

        ICommonChangeBuilder ClearAttributes();

        ICommonChangeBuilder SetParent(Guid parentId);

        /// <summary>
        /// Children are added and removed by id together with their type id.
        /// </summary>
        ICommonChangeBuilder AddChild(Guid childId, int typeId);

        ICommonChangeBuilder RemoveChild(Guid childId, int typeId);

        ICommonChangeBuilder AddRelation(DRelation relation);

        ICommonChangeBuilder RemoveRelationById(Guid relationId);

        ICommonChangeBuilder SetAutocompleteParent(bool value);

        INObject GetNewObject();

        ICommonChangeBuilder SetAttachments(IEnumerable<INObject> attachments);

        bool AnyChanges();
    }
}
