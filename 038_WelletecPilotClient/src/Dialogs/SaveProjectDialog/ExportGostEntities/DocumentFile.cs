/*
 * One file entry of a document. Its name and timestamps are XML attributes, and its signature
 * requests are a child element written only when there is at least one. Source keeps the
 * repository file for lookups and is not serialized.
 */
using Welletec.Pilot.DataClasses;
using System.Linq;
using System.Xml.Serialization;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportGostEntities
{
    public class DocumentFile
    {
        /// <summary>
        /// Created here so the ShouldSerialize check and the code that adds requests never meet a
        /// null container.
        /// </summary>
        public DocumentFile()
        {
            SignatureRequests = new SignatureRequests();
        }

        [XmlAttribute]
        public string FileName { get; set; }

        [XmlAttribute]
        public long FileCreated { get; set; }

        [XmlAttribute]
        public long FileAccessed { get; set; }

        [XmlAttribute]
        public long FileModified { get; set; }

        [XmlElement]
        public SignatureRequests SignatureRequests { get; set; }

        [XmlIgnore]
        public INFile Source { get; set; }

        public bool ShouldSerializeSignatureRequests()
        {
            return SignatureRequests.SignatureRequest.Any();
        }
    }
}
