/*
 * Describes one file in an import: its optional id, name, timestamps, the signature requests
 * attached to it, and whether it is new.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.EnterpriseFeatures.ProjectImport
{
    public class ImportFile
    {
        public Guid? FileId { get; set; }

        public string FileName { get; set; }

        public DateTime? Created { get; set; }

        public DateTime? Accessed { get; set; }

        public DateTime? Modified { get; set; }

        private List<ImportSignatureRequest> _requests;
        public List<ImportSignatureRequest> SignatureRequests
        {
            // Created on first read, so the getter never returns null, even after null is
            // assigned.
            get
            {
                _requests = _requests ?? new List<ImportSignatureRequest>();
                return _requests;
            }
            set
            {
                _requests = value;
            }
        }

        /// <summary>
        /// True when any request's SignatureFileName equals FileName exactly, using case-sensitive
        /// string equality.
        /// </summary>
        public bool IsAttachedSignature => SignatureRequests.Any(x => x.SignatureFileName == FileName);

        public bool IsNew { get; set; } = true;

    }
}
