/*
 * Reads CMS SignedData containers that embed a signed document (PDF or XPS), splitting them into
 * the document bytes plus one DetachedSignature per signer, and builds such containers from a
 * document and separately produced signatures. Every input first passes through ToDer, which
 * accepts PEM, Base64 text or raw DER by way of SignatureEncoding. It then goes through
 * ReadSignedData, which returns null unless the outer ContentInfo is SignedData. Loading runs from
 * a file or stream to bytes and then to the byte-array TryLoad; Build runs the other way and
 * merges the parsed signatures into one DER container. The document type is decided by scanning
 * the content bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Utilities.Encoders;

namespace Welletec.Pilot.Common.Signatures
{
    public class AttachedSignature
    {
        /// <summary>
        /// The header may start anywhere within the first PDF_HEADER_SEARCH_LENGTH bytes, not only
        /// at offset zero, so leading bytes before it are tolerated.
        /// </summary>
        private static readonly byte[] PdfHeader = System.Text.Encoding.ASCII.GetBytes("%PDF-");
        private const int PDF_HEADER_SEARCH_LENGTH = 1024;
        /// <summary>
        /// ZIP local file header signature; XPS packages are ZIP archives, so the content must
        /// start with these bytes.
        /// </summary>
        private static readonly byte[] ZipHeader = { 0x50, 0x4B, 0x03, 0x04 };
        /// <summary>
        /// XPS is recognised by this name occurring anywhere in the bytes; only the content side is
        /// lowercased during matching, so this value must stay lowercase.
        /// </summary>
        private static readonly byte[] FixedDocumentSequenceExtension = System.Text.Encoding.ASCII.GetBytes(".fdseq");

        private AttachedSignature(byte[] content, IReadOnlyList<DetachedSignature> signatures)
        {
            Content = content;
            Signatures = signatures;
        }

        public byte[] Content { get; }

        public IReadOnlyList<DetachedSignature> Signatures { get; }

        public bool IsPdf => IsPdfContent(Content);

        public bool IsXps => IsXpsContent(Content);

        public bool IsSupportedDocument => IsPdf || IsXps;

        public static bool TryLoad(string filePath, out AttachedSignature signature)
        {
            signature = null;
            // Cheap checks come first: a file with an unexpected extension, or one that does not
            // exist, is rejected without being read.
            if (!FileExtensionHelper.IsSignatureContainerAlike(filePath) || !File.Exists(filePath))
                return false;

            byte[] data;
            try
            {
                data = File.ReadAllBytes(filePath);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }

            return TryLoad(data, out signature);
        }

        public static bool TryLoad(Stream stream, out AttachedSignature signature)
        {
            // Buffers the rest of the stream from its current position; the caller's stream is
            // left open.
            using (var data = new MemoryStream())
            {
                stream.CopyTo(data);
                return TryLoad(data.ToArray(), out signature);
            }
        }

        public static bool TryLoad(byte[] data, out AttachedSignature signature)
        {
            signature = null;
            // Any parse failure, including malformed ASN.1, yields false instead of an exception.
            try
            {
                var signedData = ReadSignedData(data);
                // A detached signature has no encapsulated content and is rejected here, because
                // there is no document to extract.
                if (signedData?.EncapContentInfo?.Content is null)
                    return false;

                // The encapsulated content must be an OCTET STRING, and its octets are the raw
                // document bytes.
                var content = Asn1OctetString.GetInstance(signedData.EncapContentInfo.Content).GetOctets();
                // Each signer becomes its own DetachedSignature, which keeps the container's
                // certificates and CRLs but drops the content.
                var signatures = signedData.SignerInfos
                    .Select(signerInfo => DetachedSignature.Create(signedData, SignerInfo.GetInstance(signerInfo)))
                    .ToList();

                // A SignedData with zero signers is not accepted as a container.
                if (!signatures.Any())
                    return false;

                signature = new AttachedSignature(content, signatures);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        public static bool IsDocumentContainer(string filePath)
        {
            // True only when the file loads as a signed container and its content is detected as
            // PDF or XPS.
            return TryLoad(filePath, out var container) && container.IsSupportedDocument;
        }

        public string SaveContent(string containerPath)
        {
            // A fresh GUID-named subdirectory per call keeps the written file from colliding with
            // earlier extractions of the same container.
            var tempDirectory = Path.Combine(SpecialDirectoryProvider.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(tempDirectory);
            // Content that is not detected as XPS is written with .pdf, including content that is
            // neither format.
            var extension = IsXps ? ".xps" : ".pdf";
            var fileName = Path.Combine(tempDirectory, GetContentFileName(Path.GetFileName(containerPath), extension));
            File.WriteAllBytes(fileName, Content);
            return fileName;
        }

        public static string GetContentFileName(string containerFileName, string extension = ".pdf")
        {
            // Strips the container extension: "report.pdf.p7s" becomes "report.pdf", which already
            // ends in ".pdf" and is returned unchanged, while "report.p7s" becomes "report" and
            // gets ".pdf" appended.
            var fileNameWE = Path.GetFileNameWithoutExtension(containerFileName);
            // A name such as ".p7s" has an empty name without extension, so the full name is kept
            // and the result is ".p7s.pdf".
            if (string.IsNullOrEmpty(fileNameWE))
                fileNameWE = Path.GetFileName(containerFileName);

            return string.Equals(Path.GetExtension(fileNameWE), extension, StringComparison.OrdinalIgnoreCase)
                ? fileNameWE
                : fileNameWE + extension;
        }

        public static byte[] Build(byte[] content, IEnumerable<byte[]> detachedSignatures)
        {
            // Each input may be PEM, Base64 or DER; any input that is not SignedData makes
            // ReadSignedData return null, and the whole build fails.
            var signedDataList = detachedSignatures.Select(ReadSignedData).ToList();
            if (!signedDataList.Any() || signedDataList.Any(x => x is null))
                throw new ArgumentException("Invalid signature", nameof(detachedSignatures));

            // The first signature's content type becomes the encapsulated content type, and every
            // other signature must match it exactly.
            var contentType = signedDataList[0].EncapContentInfo.ContentType;
            if (signedDataList.Any(x => !x.EncapContentInfo.ContentType.Equals(contentType)))
                throw new ArgumentException("Signatures have different content types", nameof(detachedSignatures));

            // Digest algorithms, certificates and CRLs shared by several signatures appear once,
            // deduplicated by DER encoding; signer infos are all kept as given.
            var digestAlgorithms = Distinct(signedDataList.SelectMany(x => x.DigestAlgorithms));
            var certificates = Distinct(signedDataList.Where(x => x.Certificates != null).SelectMany(x => x.Certificates));
            var crls = Distinct(signedDataList.Where(x => x.CRLs != null).SelectMany(x => x.CRLs));
            var signerInfos = signedDataList.SelectMany(x => x.SignerInfos).ToArray();

            // The content is embedded as an OCTET STRING, which makes the result an attached
            // signature; empty certificate or CRL collections are omitted rather than written as
            // empty sets.
            var cms = new SignedData(
                new DerSet(digestAlgorithms), 
                new ContentInfo(contentType, new DerOctetString(content)),
                certificates.Any() ? new DerSet(certificates) : null,
                crls.Any() ? new DerSet(crls) : null,
                new DerSet(signerInfos));

            return new ContentInfo(CmsObjectIdentifiers.SignedData, cms).GetEncoded("DER");
        }

        public static string GetShortId(byte[] signature)
        {
            // The signature is normalised to DER first, and the id is taken from its first
            // signer's signature value.
            return CmsSignedDataUtils.GetShortId(new CmsSignedData(ToDer(signature)));
        }

        public static bool IsPdfContent(byte[] content)
        {
            if (content is null)
                return false;

            // Last start index at which the 5-byte header still fits in the search window: for
            // 2000 bytes it is 1019, and for content shorter than 5 bytes it is negative, so the
            // loop never runs.
            var len = Math.Min(content.Length, PDF_HEADER_SEARCH_LENGTH) - PdfHeader.Length;
            for (var i = 0; i <= len; ++i)
            {
                var j = 0;
                while (j < PdfHeader.Length && content[i + j] == PdfHeader[j])
                    j++;

                if (j == PdfHeader.Length)
                    return true;
            }

            return false;
        }

        public static bool IsXpsContent(byte[] content)
        {
            if (content is null)
                return false;

            // The 4-byte ZIP signature must sit at the very start before the scan begins.
            if (content.Length < ZipHeader.Length || ZipHeader.Where((b, i) => content[i] != b).Any())
                return false;

            // Unlike the PDF check, the scan covers the whole content rather than a fixed window.
            var len = content.Length - FixedDocumentSequenceExtension.Length;
            for (var i = 0; i <= len; ++i)
            {
                var j = 0;
                // Content bytes are lowercased as chars, so ".FDSEQ" also matches.
                while (j < FixedDocumentSequenceExtension.Length &&
                       char.ToLowerInvariant((char)content[i + j]) == FixedDocumentSequenceExtension[j])
                    j++;

                if (j == FixedDocumentSequenceExtension.Length)
                    return true;
            }

            return false;
        }

        internal static byte[] ToDer(byte[] data)
        {
            // Null or empty input yields null, which ReadSignedData treats as "not a signature".
            if (data is null || data.Length == 0)
                return null;

            try
            {
                // SignatureEncoding turns PEM, Base64 text or raw binary into Base64 text bytes,
                // so a single Base64 decode yields DER in each case.
                var base64 = SignatureEncoding.ToBase64(data);
                return base64 is null ? null : Base64.Decode(base64);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static SignedData ReadSignedData(byte[] data)
        {
            var der = ToDer(data);
            if (der is null)
                return null;

            // The outer structure must be a ContentInfo of type SignedData; any other CMS content
            // type returns null.
            var content = ContentInfo.GetInstance(Asn1Object.FromByteArray(der));
            if (!CmsObjectIdentifiers.SignedData.Equals(content.ContentType))
                return null;

            return SignedData.GetInstance(content.Content);
        }

        private static Asn1Encodable[] Distinct(IEnumerable<Asn1Encodable> items)
        {
            var unique = new Dictionary<string, Asn1Encodable>(); // Hex -> Item mapping
            foreach (var item in items)
            {
                // Two items count as equal when their DER encodings are byte-identical; the first
                // occurrence is the one kept.
                var hex = Hex.ToHexString(item.GetEncoded("DER"));
                if (!unique.ContainsKey(hex))
                    unique.Add(hex, item);
            }

            return unique.Values.ToArray();
        }
    }
}
