/*
 * Works out how one XPS stream (the source) differs from another (the destination). Compare uses
 * XpsImporter to split each stream into its body, annotations, signature definitions and digital
 * signatures. It then opens both bodies as packages and sets the Same* flags. Annotations,
 * definitions and messages are compared only when page content and signatures already match. The
 * New* lists then hold what the source adds, and NewVersion and SameFile combine the flags.
 * GetXpsContentMd5 separately fingerprints the pages of a single stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Annotations;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.Client.DocumentImport;
using Welletec.Pilot.Client.Xps;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.XpsRender.Annotations.Chat;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.Client.Xps
{
    public class XpsEqualityResolver : IXpsEqualityResolver
    {
        private readonly Stream _xpsStreamSource;

        private readonly Stream _xpsStreamDest;

        public XpsEqualityResolver(Stream xpsStreamSource, Stream xpsStreamDest )
        {
            _xpsStreamSource = xpsStreamSource;
            _xpsStreamDest = xpsStreamDest;
        }

        /// <summary>
        /// Holds what XpsImporter splits out of one stream, so that source and destination are
        /// handled the same way.
        /// </summary>
        struct XpsPart
        {
            public IList<Annotation> annotations;
            public IList<XpsSignatureDefinition> definitions;
            public IList<DigitalSignature> signatures;
            public Stream xpsContent;
        }

        /// <summary>
        /// A new version means the page content or the set of signatures changed; annotation or
        /// definition changes alone do not count.
        /// </summary>
        public bool NewVersion => !SameXpsContent || !SameSignatures;

        /// <summary>
        /// Needs all five flags to be true. After an early return in Compare, the last three keep
        /// their default false, so SameFile is false as well.
        /// </summary>
        public bool SameFile => SameXpsContent && SameSignatures && SameAnnotations && SameSignatureDefinitions && SameAnnotationMessages;

        public bool HasSignatures { get; private set; }

        public IList<Annotation> NewAnnotations { get; private set; }

        public IList<DAnnotationMessage> NewAnnotationMessages { get; private set; }


        public IList<XpsSignatureDefinition> NewSignatureDefinitions { get; private set; }

        public bool SameXpsContent { get; set; }

        public bool SameAnnotations { get; set; }

        public bool SameAnnotationMessages { get; set; }

        public bool SameSignatures { get; set; }

        public bool SameSignatureDefinitions { get; set; }

        public void Compare()
        {
            var sourcePackInfo = new XpsPart
            {
                xpsContent = XpsImporter.GetXpsBodyStream(_xpsStreamSource, out IList<Annotation> annotationsSource
                    , out IList<XpsSignatureDefinition> signatureDefinitionsSource
                    , out IList<DigitalSignature> digitalSignaturesSource),
                annotations = annotationsSource,
                definitions = signatureDefinitionsSource,
                signatures = digitalSignaturesSource
            };

            var destPackInfo = new XpsPart
            {
                xpsContent = XpsImporter.GetXpsBodyStream(_xpsStreamDest, out IList<Annotation> annotationsDest
                    , out IList<XpsSignatureDefinition> signatureDefinitionsDest
                    , out IList<DigitalSignature> digitalSignaturesDest),
                annotations = annotationsDest,
                definitions = signatureDefinitionsDest,
                signatures = digitalSignaturesDest
            };

            var package1 = Package.Open(sourcePackInfo.xpsContent, FileMode.Open, FileAccess.Read);
            var package2 = Package.Open(destPackInfo.xpsContent, FileMode.Open, FileAccess.Read);

            SameXpsContent = CompareContent(package1, package2);
            SameSignatures = CompareSignatures(sourcePackInfo.signatures, destPackInfo.signatures);

            // Reflects only the source's signatures.
            HasSignatures = sourcePackInfo.signatures.Count > 0;

            // When content or signatures differ, the remaining comparisons are skipped.
            // SameAnnotations, SameSignatureDefinitions and SameAnnotationMessages stay false, and
            // the New* lists stay unset.
            if (!SameSignatures || !SameXpsContent)
                return;

            SameAnnotations = CompareAnnotations(sourcePackInfo.annotations, destPackInfo.annotations);
            SameSignatureDefinitions = CompareSignatureDefinitions(sourcePackInfo.definitions, destPackInfo.definitions);


            // Reads messages from the original streams, not from the extracted bodies.
            SameAnnotationMessages = CompareAnnotationMessages();
        }

        /// <summary>
        /// Matches by SpotId only: counts must be equal and each source signature needs a
        /// destination signature with the same SpotId. For example, spots A,B against B,A match,
        /// while A,B against A,C do not. Signature content itself is not compared.
        /// </summary>
        private bool CompareSignatures(IList<DigitalSignature> signaturesSource, IList<DigitalSignature> signaturesDest)
        {
            if (signaturesSource.Count != signaturesDest.Count)
                return false;
            Func<DigitalSignature, bool> func = signatureSource => signaturesDest.Any(s => s.SpotId == signatureSource.SpotId);
            return signaturesSource.All(func);
        }

        private bool CompareSignatureDefinitions(IList<XpsSignatureDefinition> definitionsSource, IList<XpsSignatureDefinition> definitionsDest)
        {
            if (definitionsSource.Count != definitionsDest.Count)
            {
                // On any mismatch the whole source list, not just the difference, becomes
                // NewSignatureDefinitions; it stays unset when the definitions match.
                NewSignatureDefinitions = definitionsSource;
                return false;
            }

            var ids = definitionsDest.Select(d => d.SpotId);

            if (definitionsSource.Any(d => !ids.Contains(d.SpotId)))
            {
                NewSignatureDefinitions = definitionsSource;
                return false;
            }

            return true;
        }

        private bool CompareAnnotationMessages()
        {
            var messagesSource = XpsTools.ReadAnnotationMessages(_xpsStreamSource);
            var messagesDest = XpsTools.ReadAnnotationMessages(_xpsStreamDest);

            // Keeps the source messages absent from the destination, using the message type's own
            // equality.
            NewAnnotationMessages = messagesSource.Except(messagesDest).ToList();

            return NewAnnotationMessages.Count == 0;
        }

        /// <summary>
        /// Annotations are matched by Id only. Annotations found only in the destination don't
        /// affect the result, so a source that lost annotations still counts as the same.
        /// </summary>
        private bool CompareAnnotations(IList<Annotation> annotationsSource, IList<Annotation> annotationsDest)
        {
            var ids = annotationsDest.Select(a => a.Id);
            NewAnnotations = annotationsSource.Where(a => !ids.Contains(a.Id)).ToList();

            return NewAnnotations.Count == 0;
        }

        /// <summary>
        /// Compares fixed-page parts pairwise in the order GetParts returns them, so the same pages
        /// in a different order count as different content. A page-count mismatch, for example 3
        /// against 4, returns false at once.
        /// </summary>
        private bool CompareContent(Package package1, Package package2)
        {
            var contentPartList1 = package1.GetParts()
                .Where(p => p.ContentType.Equals("application/vnd.ms-package.xps-fixedpage+xml")).ToList();

            var contentPartList2 = package2.GetParts()
                .Where(p => p.ContentType.Equals("application/vnd.ms-package.xps-fixedpage+xml")).ToList();

            if (contentPartList1.Count != contentPartList2.Count)
                return false;

            for (int i = 0; i < contentPartList1.Count; i++)
            {
                PackagePart part1 = contentPartList1[i];
                PackagePart part2 = contentPartList2[i];

                using (Stream content1Stream = part1.GetStream(FileMode.Open, FileAccess.Read))
                using (Stream content2Stream = part2.GetStream(FileMode.Open, FileAccess.Read))
                {
                    // Unequal lengths already prove the pages differ, so hashing is skipped.
                    if (content1Stream.Length != content2Stream.Length)
                        return false;

                    var hash1 = MD5.Create().ComputeHash(content1Stream);
                    var hash2 = MD5.Create().ComputeHash(content2Stream);

                    if (!hash1.SequenceEqual(hash2))
                        return false;
                };
            }

            return true;
        }

        /// <summary>
        /// Builds a fingerprint by concatenating the MD5 string of each fixed-page part in package
        /// order. Other parts such as signatures or annotations don't affect it, and a package with
        /// no pages gives an empty string.
        /// </summary>
        public static string GetXpsContentMd5( Stream xpsStream  )
        {
            
            var package = Package.Open(xpsStream, FileMode.Open, FileAccess.Read);
            var contentPartList = package.GetParts()
                .Where(p => p.ContentType.Equals("application/vnd.ms-package.xps-fixedpage+xml")).ToList();

            StringBuilder bld = new StringBuilder();

            foreach (var packagePart in contentPartList)
            {
                using (var contentStream = packagePart.GetStream(FileMode.Open, FileAccess.Read))
                {
                    var md5String = FileHelper.ComputeMD5(contentStream);
                    bld.Append(md5String);
                }
            }

            return bld.ToString();
        }
    }
}
