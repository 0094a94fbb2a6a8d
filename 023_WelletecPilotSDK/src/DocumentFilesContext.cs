/*
 * Immutable context for document file work: the document, the selected storage objects, two flags
 * and a DocumentFilesUsage. The constructor fixes all of them, and the properties are get-only.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.SDK
{
    public class DocumentFilesContext : MarshalByRefObject
    {
        /// <summary>
        /// Stores every argument as given without checks, so a null document or selection reaches
        /// readers unchanged, and selectedObjects stays the caller's instance.
        /// </summary>
        public DocumentFilesContext(IDataObject document, IEnumerable<IStorageDataObject> selectedObjects, bool isContext, bool isMounted, DocumentFilesUsage documentFilesUsage)
        {
            Document = document;
            SelectedObjects = selectedObjects;
            IsContext = isContext;
            IsMounted = isMounted;
            DocumentFilesUsage = documentFilesUsage;
        }

        public IDataObject Document { get; }
        public IEnumerable<IStorageDataObject> SelectedObjects { get; }
        public bool IsContext { get; }
        public bool IsMounted { get; }
        public DocumentFilesUsage DocumentFilesUsage { get; }
    }
}
