/*
 * Holds one signature request from an import package: CadesType, PublicKeyOid, signature file name
 * and ids.
 */
using System;

namespace Welletec.Pilot.EnterpriseFeatures.ProjectImport
{
    public class ImportSignatureRequest
    {
        public string CadesType { get; set; }
        public string PublicKeyOid { get; set; }
        public string SignatureFileName { get; set; }
        public Guid Id { get; set; }
        public string ShortSignId { get; set; }
    }
}
