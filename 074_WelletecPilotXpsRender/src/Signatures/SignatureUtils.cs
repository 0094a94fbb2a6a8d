using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Windows.Xps.Packaging;
using System.Xml.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.XpsRender.Signatures
{
    /// <summary>
    /// Signature requests (XPS signature definitions) and embedded signatures of an XPS package:
    /// reading, adding and removing them, and merging stored signatures back into a package.
    /// </summary>
    public static class SignatureUtils
    {
        public static Guid NewSpotId()
        {
            return global::Welletec.Pilot.Common.Utils.SignatureUtils.NewSpotId();
        }

        /// <summary>
        /// The signer id of a position: the database id with its first eight hex digits set to
        /// ffffffff, then bytes 4..7 overwritten by the position id in big-endian order.
        /// </summary>
        public static Guid Id2Guid(Guid databaseId, int id)
        {
            var idBytes = BitConverter.GetBytes(id);
            var guidBytes = new Guid("ffffffff" + databaseId.ToString().Substring(8)).ToByteArray();

            guidBytes[4] = idBytes[3];
            guidBytes[5] = idBytes[2];
            guidBytes[6] = idBytes[1];
            guidBytes[7] = idBytes[0];

            return new Guid(guidBytes);
        }

        /// <summary>
        /// A merge is good when no part conflicted and something was merged or already there.
        /// </summary>
        public static bool IsResultOk(this SignResult result)
        {
            return (result & SignResult.PackageConflict) == 0
                   && (result & (SignResult.SignedSuccessfully | SignResult.SignatureExists)) != 0;
        }

        /// <summary>
        /// True when the package carries an embedded signature; a missing package has none.
        /// </summary>
        public static bool HasSignature(this Package package)
        {
            return package != null && new PackageDigitalSignatureManager(package).IsSigned;
        }

        public static bool HasSignatureRequests(Package package)
        {
            using (var xpsDoc = new XpsDocument(package))
            {
                return GetSignatureDefinitions(xpsDoc).Any();
            }
        }

        /// <summary>
        /// The SignatureDefinition elements of the package's signature definitions parts (found by
        /// the constants' relationship type, so without opening the package as an XPS document).
        /// </summary>
        public static IEnumerable<XElement> GetSignatureRequests(this Package package, XpsConstants constants)
        {
            var result = new List<XElement>();
            foreach (var part in package.GetParts().ToList())
            {
                foreach (var relationship in part.GetRelationshipsByType(constants.TypeSignatureDefinitions))
                {
                    var uri = PackUriHelper.ResolvePartUri(part.Uri, relationship.TargetUri);
                    if (!package.PartExists(uri))
                        continue;

                    using (var stream = package.GetPart(uri).GetStream(FileMode.Open, FileAccess.Read))
                    {
                        result.AddRange(XElement.Load(stream).DescendantsAndSelf().Where(e => e.Name.LocalName == "SignatureDefinition"));
                    }
                }
            }
            return result;
        }

        public static IEnumerable<XpsSignatureDefinition> GetSignatureDefinitions(XpsDocument xpsDoc)
        {
            return GetFixedDocuments(xpsDoc)
                .SelectMany(d => d.SignatureDefinitions ?? Enumerable.Empty<XpsSignatureDefinition>())
                .ToList();
        }

        /// <summary>
        /// The request a definition of the document stands for: its spot id is the request id, its
        /// intent the role (the reverse of the client's ToXpsSignatureDefinition); a definition
        /// names no position (-1).
        /// </summary>
        public static DSignatureRequest ToDSignatureRequest(this XpsSignatureDefinition definition)
        {
            return new DSignatureRequest
            {
                Id = definition.SpotId ?? Guid.Empty,
                RequestedSigner = definition.RequestedSigner,
                Role = definition.Intent,
                PositionId = -1
            };
        }

        /// <summary>
        /// Adds the definitions to the first fixed document of the package.
        /// </summary>
        public static void AddDefinitions(XpsDocument xpsDoc, XpsSignatureDefinition[] definitions)
        {
            var document = GetFixedDocuments(xpsDoc).First();
            foreach (var definition in definitions)
            {
                document.AddSignatureDefinition(definition);
            }
            document.CommitSignatureDefinition();
        }

        public static void RemoveSignatureDefinitions(XpsDocument xpsDoc)
        {
            foreach (var document in GetFixedDocuments(xpsDoc))
            {
                if (document.SignatureDefinitions == null)
                    continue;

                foreach (var definition in document.SignatureDefinitions.ToList())
                {
                    document.RemoveSignatureDefinition(definition);
                }
                document.CommitSignatureDefinition();
            }
        }

        /// <summary>
        /// Puts each stored signature (a package holding a signature origin, the signature part
        /// and its certificate) into the package. A signature part the package already holds is
        /// left as it is (SignatureExists); a stored package without a signature origin is a
        /// PackageConflict.
        /// </summary>
        public static SignResult SignPackage(Package package, IList<DigitalSignature> digitalSignatures)
        {
            SignResult result = 0;
            foreach (var digitalSignature in digitalSignatures)
            {
                using (var stream = new MemoryStream(digitalSignature.Data, false))
                using (var source = Package.Open(stream, FileMode.Open, FileAccess.Read))
                {
                    result |= MergeSignature(source, package);
                }
            }
            return result;
        }

        private static SignResult MergeSignature(Package source, Package package)
        {
            var sourceOrigin = DigitalSignatureExporter.GetOriginPart(source);
            if (sourceOrigin == null)
                return SignResult.PackageConflict;

            var origin = DigitalSignatureExporter.GetOriginPart(package);
            if (origin == null)
            {
                origin = DigitalSignatureExporter.CopyPart(sourceOrigin, package, false);
                package.CreateRelationship(origin.Uri, TargetMode.Internal, DigitalSignatureExporter.OriginRelationshipType);
            }

            SignResult result = 0;
            foreach (var relationship in sourceOrigin.GetRelationshipsByType(DigitalSignatureExporter.SignatureRelationshipType))
            {
                var signatureUri = PackUriHelper.ResolvePartUri(sourceOrigin.Uri, relationship.TargetUri);
                if (package.PartExists(signatureUri))
                {
                    result |= SignResult.SignatureExists;
                    continue;
                }

                DigitalSignatureExporter.CopyPart(source.GetPart(signatureUri), package, true);
                origin.CreateRelationship(signatureUri, TargetMode.Internal, DigitalSignatureExporter.SignatureRelationshipType);
                result |= SignResult.SignedSuccessfully;
            }
            return result;
        }

        private static IEnumerable<IXpsFixedDocumentReader> GetFixedDocuments(XpsDocument xpsDoc)
        {
            var sequence = xpsDoc.FixedDocumentSequenceReader;
            return sequence != null ? sequence.FixedDocuments : Enumerable.Empty<IXpsFixedDocumentReader>();
        }
    }
}
