/*
 * One signature request on a file: the name of the saved signature file, the CAdES type, the
 * public key OID, the request id and an optional short id.
 */
using System;
using System.Xml.Serialization;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportGostEntities
{
    public class SignatureRequest
    {
        public SignatureRequest() { }

        [XmlAttribute]
        public string SignatureFileName { get; set; }

        [XmlAttribute]
        public string CadesType { get; set; }

        [XmlAttribute]
        public string PublicKeyOid { get; set; }

        [XmlAttribute]
        public Guid Id { get; set; }

        [XmlAttribute]
        public string ShortSignId { get; set; }

        /// <summary>
        /// Document.SetSignatureRequests leaves ShortSignId null when no short id was recorded, and
        /// this check drops the attribute in that case.
        /// </summary>
        public bool ShouldSerializeShortSignId()
        {
            return !string.IsNullOrEmpty(ShortSignId);
        }
    }
}
