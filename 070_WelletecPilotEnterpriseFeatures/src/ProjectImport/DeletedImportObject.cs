/*
 * Plain data holder for an imported object: id, parent id, title, level, delete flag and type.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.EnterpriseFeatures.ProjectImport
{
    internal class DeletedImportObject
    {
        internal Guid Id;
        internal Guid ParentId;
        internal string Title;
        internal int Level;
        internal bool IsDelete;
        internal INType Type;
    }
}
