/*
 * Compares two XPS documents part by part. Compare passes each stream through XpsPartsExtruder,
 * which returns a copy with signatures and signature definitions removed plus an annotation hash,
 * and then checks fixed-page content by MD5, signatures and definitions by SpotId, and annotations
 * by hash. The results go into the Same* properties, from which NewVersion and SameFile are
 * derived, while NewSignatures and NewSignatureDefinitions report the source items that the
 * destination lacks. A static helper builds one MD5 string over the fixed pages of a single
 * package.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.DocumentComparer.UI;
using Welletec.Pilot.XpsRender.Signatures;

namespace Welletec.Pilot.DocumentComparer
{
    public class XpsEqualityResolver : IXpsEqualityResolver
    {
        /// <summary>
        /// Only parts of this content type are compared or hashed, so changes in other parts do not
        /// affect the results.
        /// </summary>
        private const string FixedPageContentType = "application/vnd.ms-package.xps-fixedpage+xml";

        /// <summary>
        /// Holds what the extruder yields for one side of the comparison.
        /// </summary>
        private struct XpsPart
        {
            public Stream xpsContent;
            public byte[] AnnotationStreamHash;
            public IList<XpsSignatureDefinition> definitions;
            public IList<DigitalSignature> signatures;
        }

        /// <summary>
        /// Новая версия. Это ещё не значит что требуется сохранять новую версию файла. См. SameFile
        /// </summary>
        public bool NewVersion => !SameXpsContent;

        /// <summary>
        /// Файл не изменился, сохранять новую версию не требуется
        /// </summary>
        public bool SameFile => SameXpsContent && SameSignatures && SameAnnotations && SameSignatureDefinitions;

        /// <summary>
        /// Подписи внутри файла есть
        /// </summary>
        public bool HasSignatures { get; private set; }

        /// <summary>
        /// Set only when definitions differ, and then to the whole source list; otherwise it keeps
        /// its earlier value, which is null at first.
        /// </summary>
        public IList<XpsSignatureDefinition> NewSignatureDefinitions { get; private set; }

        /// <summary>
        /// Source signatures whose SpotId appears nowhere in the destination.
        /// </summary>
        public IList<DigitalSignature> NewSignatures { get; private set; }

        public bool SameXpsContent { get; set; }

        public bool SameAnnotations { get; set; }

        public bool SameSignatures { get; set; }

        public bool SameSignatureDefinitions { get; set; }

        public void Compare(Stream xpsStreamSource, Stream xpsStreamDest)
        {
            var source = new XpsPart();
            var dest = new XpsPart();

            // The body streams have had signatures and definitions removed, so signing or adding
            // signature spots does not count as a content change.
            source.xpsContent = XpsPartsExtruder.GetXpsBodyStream(xpsStreamSource, out source.AnnotationStreamHash,
                out source.definitions, out source.signatures);
            dest.xpsContent = XpsPartsExtruder.GetXpsBodyStream(xpsStreamDest, out dest.AnnotationStreamHash,
                out dest.definitions, out dest.signatures);

            var package1 = Package.Open(source.xpsContent, FileMode.Open, FileAccess.Read);
            var package2 = Package.Open(dest.xpsContent, FileMode.Open, FileAccess.Read);

            SameXpsContent = CompareContent(package1, package2);

            SameSignatures = CompareSignatures(source.signatures, dest.signatures);
            // Looks at the source document only.
            HasSignatures = source.signatures.Count > 0;

            // A missing annotation part hashes to an empty array, so two documents without
            // annotations compare as equal.
            SameAnnotations = source.AnnotationStreamHash.SequenceEqual(dest.AnnotationStreamHash);

            SameSignatureDefinitions = CompareSignatureDefinitions(source.definitions, dest.definitions);
        }

        private bool CompareSignatures(IList<DigitalSignature> signaturesSource, IList<DigitalSignature> signaturesDest)
        {
            // Filled before the count check, so it is set even when the counts differ: source
            // spots {A, B} against destination {B} give [A], and the method returns false.
            NewSignatures = signaturesSource
                            .Where(x => signaturesDest.All(s => s.SpotId != x.SpotId))
                            .ToList();

            if (signaturesSource.Count != signaturesDest.Count)
                return false;

            // With equal counts, each source SpotId must occur in the destination, in any order:
            // {A, B} against {B, A} is true.
            return signaturesSource.All(signatureSource => signaturesDest.Any(s => s.SpotId == signatureSource.SpotId));
        }

        private bool CompareSignatureDefinitions(IList<XpsSignatureDefinition> definitionsSource, IList<XpsSignatureDefinition> definitionsDest)
        {
            // On any mismatch the whole source list is reported, not only the missing definitions.
            if (definitionsSource.Count != definitionsDest.Count)
            {
                NewSignatureDefinitions = definitionsSource;
                return false;
            }

            var ids = definitionsDest.Select(d => d.SpotId).ToArray();

            if (definitionsSource.Any(d => !ids.Contains(d.SpotId)))
            {
                NewSignatureDefinitions = definitionsSource;
                return false;
            }

            return true;
        }

        private bool CompareContent(Package package1, Package package2)
        {
            // Pages are paired by position in the order GetParts returns them.
            var gipgs1 = package1.GetParts().Where(p => p.ContentType.Equals(FixedPageContentType)).ToList();
            var gipgs2 = package2.GetParts().Where(p => p.ContentType.Equals(FixedPageContentType)).ToList();
            if (gipgs1.Count != gipgs2.Count)
                return false;

            for (var i = 0; i < gipgs1.Count; i++)
            {
                var p1 = gipgs1[i];
                var p2 = gipgs2[i];
                using (var s1 = p1.GetStream(FileMode.Open, FileAccess.Read))
                using (var s2 = p2.GetStream(FileMode.Open, FileAccess.Read))
                {
                    // A length mismatch settles the page without hashing it.
                    if (s1.Length != s2.Length)
                        return false;
                    
                    // Pages with equal MD5 hashes are treated as identical.
                    var md1 = MD5.Create().ComputeHash(s1);
                    var md2 = MD5.Create().ComputeHash(s2);
                    if (!md1.SequenceEqual(md2))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Appends the hex MD5 of each fixed page in part order with no separator, so two pages
        /// give 64 characters and a package with no pages gives an empty string.
        /// </summary>
        public static string GetXpsContentMd5(Stream xpsStream)
        {
            var package = Package.Open(xpsStream, FileMode.Open, FileAccess.Read);
            var parts = package.GetParts().Where(p => p.ContentType.Equals(FixedPageContentType)).ToList();
            var fixedPageMd5File = new System.Text.StringBuilder();
            foreach (var packagePart in parts)
            {
                using (var stream = packagePart.GetStream(FileMode.Open, FileAccess.Read))
                {
                    fixedPageMd5File.Append(ComputeMD5(stream));
                }
            }
            return fixedPageMd5File.ToString();
        }

        /// <summary>
        /// Получение хеша потока.
        /// </summary>
        /// <param name="stream">входные данные</param>
        /// <returns>хеш MD5, как hex-строка</returns>
        private static string ComputeMD5(Stream stream)
        {
            // Rewinds a seekable stream so the whole stream is hashed even if it was read before.
            if (stream.CanSeek)
                stream.Position = 0;

            using (var objMD5CryptoService = new MD5CryptoServiceProvider())
            {
                var hash = objMD5CryptoService.ComputeHash(stream);
                // Gives lowercase hex without dashes, 32 characters per hash.
                return System.BitConverter.ToString(hash).Replace("-", string.Empty).ToLower();
            }
        }
    }
}
