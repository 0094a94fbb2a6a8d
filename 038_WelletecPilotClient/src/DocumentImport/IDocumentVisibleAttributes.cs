/*
 * A document's Guid, object type, attribute values keyed by name, and a version time stored as a
 * long.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.DocumentImport
{
    public interface IDocumentVisibleAttributes
    {
        Guid Guid { get; }
        INType ObjectType { get; }
        Dictionary<string, DValue> AttributeValues { get; }
        long VersionTime { get; }
    }
}
