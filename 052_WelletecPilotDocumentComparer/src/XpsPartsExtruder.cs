/*
 * Copies an XPS stream into memory and prepares the copy for comparison: it hashes the annotation
 * part if there is one, exports the digital signatures, then removes all package signatures and
 * signature definitions from the copy. It returns the altered copy together with the annotation
 * hash and the removed definitions and signatures.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.DocumentComparer
{
    public class XpsPartsExtruder
    {
        public static MemoryStream GetXpsBodyStream(Stream xpsStream, out byte[] annotationStramHash,
            out IList<XpsSignatureDefinition> definitions, out IList<DigitalSignature> signatures)
        {
            const string AnnotationGuidV1 = "urn:uuid:DBE44560-FCCE-4CD9-B5E7-3253FED110B5";
            const string AnnotationUriV1 = "/DAnnotations.xml";

            var xpsMemory = IoUtils.CreateMemoryStream(xpsStream);
            // The first package handle is used only to read the annotation part, and it is closed
            // before the same memory stream is opened again below.
            using (var package = Package.Open(xpsMemory, FileMode.Open, FileAccess.ReadWrite))
            {
                // The annotation part is looked up by its fixed GUID and URI. When it is absent
                // the hash becomes an empty array, so documents without annotations get equal
                // hashes.
                using (var annotationStream = XpsTools.GetStreamInPackage(package, AnnotationGuidV1, AnnotationUriV1, "application/x-welletec.dannotations+xml", false))
                {
                    if (annotationStream != null)
                        annotationStramHash = MD5.Create().ComputeHash(annotationStream);
                    else
                        annotationStramHash = new byte[0];
                }
            }

            // Signatures are exported from the copy before the next block removes them.
            signatures = new DigitalSignatureExporter().ExportFromXps(xpsMemory);
            using (var package = Package.Open(xpsMemory, FileMode.Open, FileAccess.ReadWrite))
            {
                var manager = new System.IO.Packaging.PackageDigitalSignatureManager(package);
                // Removing the signatures before the definitions leaves a copy whose pages can be
                // compared without signing data.
                manager.RemoveAllSignatures();

                using (var xpsDocument = new XpsDocument(package))
                {
                    // ToList takes the definitions before the next line removes them from the
                    // document.
                    definitions = SignatureUtils.GetSignatureDefinitions(xpsDocument).ToList();
                    SignatureUtils.RemoveSignatureDefinitions(xpsDocument);
                }
            }

            return xpsMemory;
        }
    }
}
