/*
 * Holds a document's type, attribute values, identifier and version time for
 * IDocumentVisibleAttributes; every value is set only by the constructor and cannot be changed
 * from outside.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.DocumentImport
{
    internal class DocumentVisibleAttributes : IDocumentVisibleAttributes
    {
        public Guid Guid { get; private set; }
        public INType ObjectType { get; private set; }
        public Dictionary<string, DValue> AttributeValues { get; private set; }
        public long VersionTime { get; private set; }

        /// <summary>
        /// If versionTime is omitted, the fixed default is stored.
        /// </summary>
        public DocumentVisibleAttributes(INType objectType, Dictionary<string, DValue> attributeValues,
            Guid guid, long versionTime = 666666)
        {
            ObjectType = objectType;
            AttributeValues = attributeValues;
            VersionTime = versionTime;
            Guid = guid;
        }
    }
}
