/*
 * Extension methods that let code holding an IFileStorage call the file operations of
 * IObjectChangeBuilder. Most wrap the storage in a new FileStorageProvider and forward to the
 * overload that takes a provider. The replace helpers first delete an existing file and then add
 * the document. AddSignatures turns each detached signature into a stored .sig file plus a
 * signature request on the target file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Common.Utils;

namespace Welletec.Pilot.ProjectionsRepository
{
    public static class ObjectChangeBuilderExtensions
    {
        public static INFile AddFile(this IObjectChangeBuilder builder, IDocumentInfo document, IFileStorage fileStorage)
        {
            var provider = new FileStorageProvider(fileStorage);
            return builder.AddFile(document, provider);
        }

        public static INFile AddFileInSnapshot(this IObjectChangeBuilder builder, DateTime snapshotCreated, IDocumentInfo document, IFileStorage fileStorage)
        {
            var provider = new FileStorageProvider(fileStorage);
            return builder.AddFileInSnapshot(snapshotCreated, document, provider);
        }

        /// <summary>
        /// The lookup is made in the new state's actual file snapshot, and only the first file with
        /// that exact name (ordinal, case-sensitive comparison) is deleted. If no file has that
        /// name, this acts as a plain add.
        /// </summary>
        public static INFile AddOrReplaceFile(this IObjectChangeBuilder builder, IDocumentInfo document, string filename, IFileStorage fileStorage)
        {
            var file = builder.Change.New.ActualFileSnapshot.Files.FirstOrDefault(x => x.Name == filename);
            if (file != null)
                builder.DeleteFile(file.Id);
            return AddFile(builder, document, fileStorage);
        }

        /// <summary>
        /// The id is passed to DeleteFile without checking that such a file exists. The add then
        /// runs the same way as in the name-based overload.
        /// </summary>
        public static INFile AddOrReplaceFile(this IObjectChangeBuilder builder, IDocumentInfo document, Guid fileId, IFileStorage fileStorage)
        {
            builder.DeleteFile(fileId);
            return AddFile(builder, document, fileStorage);
        }

        public static INFile AddLocalFile(this IObjectChangeBuilder builder, Guid id, string name, DateTime created, DateTime accessed, DateTime modified, IFileStorage fileStorage)
        {
            var provider = new FileStorageProvider(fileStorage);
            return builder.AddLocalFile(id, name, created, accessed, modified, provider);
        }

        public static void AddSignatures(this IObjectChangeBuilder builder, INFile file, IEnumerable<DocumentSignature> signatures, IFileStorage fileStorage)
        {
            AddSignatures(builder, file, signatures, new FileStorageProvider(fileStorage));
        }

        /// <summary>
        /// A null sequence adds nothing. Each signature gets its own spot id, which is used both in
        /// the .sig file name and as the request id, so the file and the request stay paired. For
        /// example, for file "a.pdf" the .sig name is "a.pdf" followed by the spot id and ".sig".
        /// </summary>
        public static void AddSignatures(this IObjectChangeBuilder builder, INFile file, IEnumerable<DocumentSignature> signatures, IFileStorageProvider fileStorageProvider)
        {
            if (signatures == null)
                return;

            foreach (var signature in signatures)
            {
                var spotId = SignatureUtils.NewSpotId();
                var now = DateTime.UtcNow;

                // Copied into a loop-local variable, so each stream factory captures its own
                // signature's bytes and not a shared variable.
                var signatureData = signature.SignatureBase64;
                var sigDocInfo = new DocumentInfo($"{file.Name}{spotId}.sig",
                    () => new MemoryStream(signatureData),
                    now, now, now);
                // The .sig file must be added first, because its generated id goes into the
                // request through WithSign.
                var sigFile = builder.AddFile(sigDocInfo, fileStorageProvider);

                var sigReq = new DSignatureRequest
                    { 
                        Id = spotId,
                        PositionId = -1,
                        Role = string.Empty,
                        IsAdditional = true,
                        PublicKeyOid = signature.PublicKeyOid,
                        LastSignCadesType = signature.CadesType
                    }
                    .WithSign(sigFile.Id.ToString());

                // The request is attached only to the file whose id matches the signed file.
                builder.AddSignatureRequest(x => x.Id == file.Id, sigReq);
            }
        }

        /// <summary>
        /// Only sets the secret flag to true, and returns the builder so calls can be chained.
        /// </summary>
        public static IObjectChangeBuilder MakeSelfSecret(this IObjectChangeBuilder builder)
        {
            return builder.SetIsSecret(true);
        }
    }
}
