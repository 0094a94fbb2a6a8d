using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;

namespace Welletec.Pilot.XpsRender.Signatures
{
    /// <summary>
    /// Takes the signatures out of a signed XPS package, each as a stored signature: a package
    /// holding the signature origin, the signature part and the parts it relates to (its
    /// certificate), the form SignatureUtils.SignPackage puts back.
    /// </summary>
    public class DigitalSignatureExporter : IDigitalSignatureExporter
    {
        internal const string OriginRelationshipType = "http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/origin";
        internal const string SignatureRelationshipType = "http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/signature";

        /// <summary>
        /// The stream is only read; a package without signatures gives an empty list.
        /// </summary>
        public List<DigitalSignature> ExportFromXps(Stream mXpStream)
        {
            var result = new List<DigitalSignature>();
            using (var package = Package.Open(mXpStream, FileMode.Open, FileAccess.Read))
            {
                var origin = GetOriginPart(package);
                if (origin == null)
                    return result;

                foreach (var relationship in origin.GetRelationshipsByType(SignatureRelationshipType))
                {
                    var signatureUri = PackUriHelper.ResolvePartUri(origin.Uri, relationship.TargetUri);
                    if (package.PartExists(signatureUri))
                        result.Add(new DigitalSignature(Export(origin, package.GetPart(signatureUri))));
                }
            }
            return result;
        }

        private static byte[] Export(PackagePart origin, PackagePart signature)
        {
            using (var stream = new MemoryStream())
            {
                using (var target = Package.Open(stream, FileMode.Create, FileAccess.ReadWrite))
                {
                    var originCopy = CopyPart(origin, target, false);
                    target.CreateRelationship(originCopy.Uri, TargetMode.Internal, OriginRelationshipType);
                    CopyPart(signature, target, true);
                    originCopy.CreateRelationship(signature.Uri, TargetMode.Internal, SignatureRelationshipType);
                }
                return stream.ToArray();
            }
        }

        internal static PackagePart GetOriginPart(Package package)
        {
            var relationship = package.GetRelationshipsByType(OriginRelationshipType).FirstOrDefault();
            if (relationship == null)
                return null;

            var uri = PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), relationship.TargetUri);
            return package.PartExists(uri) ? package.GetPart(uri) : null;
        }

        /// <summary>
        /// Copies a part; with withRelated also its relationships and the parts they lead to (a
        /// signature's certificate) that the target lacks.
        /// </summary>
        internal static PackagePart CopyPart(PackagePart part, Package target, bool withRelated)
        {
            var copy = target.CreatePart(part.Uri, part.ContentType, part.CompressionOption);
            using (var from = part.GetStream(FileMode.Open, FileAccess.Read))
            using (var to = copy.GetStream(FileMode.Create, FileAccess.Write))
            {
                from.CopyTo(to);
            }

            if (!withRelated)
                return copy;

            foreach (var relationship in part.GetRelationships().Where(r => r.TargetMode == TargetMode.Internal).ToList())
            {
                copy.CreateRelationship(relationship.TargetUri, TargetMode.Internal, relationship.RelationshipType, relationship.Id);
                var relatedUri = PackUriHelper.ResolvePartUri(part.Uri, relationship.TargetUri);
                if (!target.PartExists(relatedUri) && part.Package.PartExists(relatedUri))
                    CopyPart(part.Package.GetPart(relatedUri), target, true);
            }
            return copy;
        }
    }
}
