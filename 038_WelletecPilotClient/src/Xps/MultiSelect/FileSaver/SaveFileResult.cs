/*
 * Result shapes for saving a document's files, each extending a shared base: one holds a single
 * file, one a list of related signature files, and one holds both. A related signature pairs a
 * file with a short id.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Xps.MultiSelect.FileSaver
{
    public class SaveFileResult : SaveFileResultBase
    {
        public INFile File { get; set; }
    }

    public class MergedSignatureSaveFileResult : SaveFileResultBase
    {
        public IList<RelatedSignatureFile> RelatedFiles { get; set; }
    }

    public class AttachedSignatureSaveFileResult : SaveFileResultBase
    {
        public INFile File { get; set; }
        public IList<RelatedSignatureFile> RelatedFiles { get; set; }
    }

    public class RelatedSignatureFile
    {
        public INFile File { get; set; }
        public String ShortId { get; set; }
    }
}
