using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Tells files apart by name. Documents are recognised by extension ("Alike": only the name is
    /// looked at, not the content); the files the programs add to an object for their own use
    /// (annotations and their messages, graphic layer elements, barcode, text labels, thumbnail,
    /// signatures) by their fixed names or name prefixes. All comparisons ignore case.
    /// </summary>
    public static class FileExtensionHelper
    {
        public const string XpsExtension = ".xps";
        public const string OxpsExtension = ".oxps";
        public const string PdfExtension = ".pdf";
        public const string SignatureExtension = ".sig";

        public const string BarcodeFileName = "PilotBarcode";
        public const string TextLabelsFileName = "PilotTextLabels";
        public const string ThumbnailFileName = "PilotThumbnail";
        public const string EmbeddedXpsDigitalSignatureFileName = "PilotDigitalSignature";

        private static readonly string[] SupportedDocumentExtensions = { XpsExtension, PdfExtension };
        private static readonly string[] GraphicExtensions = { ".png", ".jpg", ".jpeg", ".jpe", ".jfif", ".tif", ".tiff" };
        private static readonly string[] EmailExtensions = { ".eml", ".msg" };
        private static readonly string[] SignatureContainerExtensions = { SignatureExtension, ".p7s", ".p7m" };

        /// <summary>
        /// Extensions of files that only accompany a document; adding or removing them does not
        /// change the document's history.
        /// </summary>
        private static readonly string[] SystemExtensions = { SignatureExtension };

        public static bool IsXpsAlike(this string fileName) => HasExtension(fileName, XpsExtension);

        public static bool IsOxpsAlike(this string fileName) => HasExtension(fileName, OxpsExtension);

        public static bool IsPdfAlike(this string fileName) => HasExtension(fileName, PdfExtension);

        public static bool IsXpsOrPdfAlike(this string fileName) => fileName.IsXpsAlike() || fileName.IsPdfAlike();

        /// <summary>
        /// A document the programs can show, sign and annotate: XPS or PDF.
        /// </summary>
        public static bool IsSupportedDocument(this string fileName) => HasAnyExtension(fileName, SupportedDocumentExtensions);

        public static bool IsSupportedDocumentForSave(this string fileName) => fileName.IsSupportedDocument();

        public static IEnumerable<string> GetSupportedDocumentExtensions() => SupportedDocumentExtensions;

        /// <summary>
        /// An image that can be turned into a PDF/A document: PNG, JPEG or TIFF.
        /// </summary>
        public static bool IsGraphicFile(this string fileName) => HasAnyExtension(fileName, GraphicExtensions);

        public static bool IsEmailFile(this string fileName) => HasAnyExtension(fileName, EmailExtensions);

        public static bool IsMsgEmailFile(this string fileName) => HasExtension(fileName, ".msg");

        /// <summary>
        /// A CMS container that may hold the signed document itself.
        /// </summary>
        public static bool IsSignatureContainerAlike(this string fileName) => HasAnyExtension(fileName, SignatureContainerExtensions);

        public static bool IsAnnotationFile(this string fileName) => HasPrefix(fileName, XpsConstantsProvider.GetAnnotationDefinition());

        public static bool IsAnnotationMessageFile(this string fileName) => HasPrefix(fileName, XpsConstantsProvider.GetAnnotationChatMessage());

        public static bool IsGraphicLayerElementFile(this string fileName) => HasPrefix(fileName, XpsConstantsProvider.GetGraphicLayerElementDefinition());

        public static bool IsGraphicLayerElementContentFile(this string fileName) => HasPrefix(fileName, XpsConstantsProvider.GetGraphicLayerElementContent());

        public static bool IsBarcodeFile(this string fileName) => IsNamed(fileName, BarcodeFileName);

        public static bool IsTextLabelsFile(this string fileName) => IsNamed(fileName, TextLabelsFileName);

        /// <summary>
        /// A file whose content the barcode and labels merger writes into the document itself: the
        /// barcode or the text labels.
        /// </summary>
        public static bool IsInjectingFile(this string fileName) => fileName.IsBarcodeFile() || fileName.IsTextLabelsFile();

        public static bool IsThumbnailAlike(this string fileName) => HasPrefix(fileName, ThumbnailFileName);

        /// <summary>
        /// A detached signature ("document name + request id + .sig") or the XPS digital signature
        /// file.
        /// </summary>
        public static bool IsDigitalSignatureFile(this string fileName) =>
            HasExtension(fileName, SignatureExtension) || IsNamed(fileName, EmbeddedXpsDigitalSignatureFileName);

        public static bool IsEmbeddedXpsDigitalSignatureFile(this INFile file) =>
            file != null && IsNamed(file.Name, EmbeddedXpsDigitalSignatureFileName);

        /// <summary>
        /// The XPS digital signature file, which signing without a signature request produces.
        /// </summary>
        public static bool IsSignatureWithoutRequestFile(this INFile file) => file.IsEmbeddedXpsDigitalSignatureFile();

        /// <summary>
        /// The XPS digital signature file, or a detached signature whose name starts with the name
        /// of another file of the list, the document it signs.
        /// </summary>
        public static bool IsAnyDigitalSignatureFile(this INFile file, IEnumerable<INFile> files)
        {
            if (file == null)
                return false;
            if (file.IsEmbeddedXpsDigitalSignatureFile())
                return true;
            if (!HasExtension(file.Name, SignatureExtension) || files == null)
                return false;

            return files.Any(x => x != null && !ReferenceEquals(x, file) && x.Id != file.Id
                                  && !string.IsNullOrEmpty(x.Name)
                                  && !HasExtension(x.Name, SignatureExtension)
                                  && file.Name.StartsWith(x.Name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A file the programs add for their own use, which users do not see as a version of the
        /// document.
        /// </summary>
        public static bool IsSystemFile(this string fileName) =>
            fileName.IsAnnotationFile() || fileName.IsAnnotationMessageFile() ||
            fileName.IsGraphicLayerElementFile() || fileName.IsGraphicLayerElementContentFile() ||
            fileName.IsBarcodeFile() || fileName.IsTextLabelsFile() || fileName.IsThumbnailAlike() ||
            fileName.IsDigitalSignatureFile();

        public static bool IsFileWithSysExt(this string fileName) => HasAnyExtension(fileName, SystemExtensions);

        /// <summary>
        /// The document file of an object: its first XPS or PDF file, or null.
        /// </summary>
        public static INFile GetDisplayedFile(this IEnumerable<INFile> files)
        {
            return files?.FirstOrDefault(x => x != null && x.Name.IsSupportedDocument());
        }

        /// <summary>
        /// The mask lists patterns separated by ';', ',' or '|', with '*' and '?' as wildcards;
        /// a bare extension such as ".pdf" stands for "*.pdf". An empty mask matches every file.
        /// </summary>
        public static bool IsFileMatchesExtensionMask(this string fileName, string mask)
        {
            if (string.IsNullOrEmpty(fileName))
                return false;

            var patterns = (mask ?? string.Empty).Split(new[] { ';', ',', '|' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim())
                .Where(x => x.Length > 0)
                .ToList();
            if (patterns.Count == 0)
                return true;

            var name = Path.GetFileName(fileName);
            foreach (var pattern in patterns)
            {
                var full = pattern.StartsWith(".", StringComparison.Ordinal) ? "*" + pattern : pattern;
                var regex = "^" + Regex.Escape(full).Replace("\\*", ".*").Replace("\\?", ".") + "$";
                if (Regex.IsMatch(name, regex, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
                    return true;
            }

            return false;
        }

        private static bool HasExtension(string fileName, string extension)
        {
            return !string.IsNullOrEmpty(fileName)
                   && string.Equals(Path.GetExtension(fileName), extension, StringComparison.OrdinalIgnoreCase);
        }

        private static bool HasAnyExtension(string fileName, IEnumerable<string> extensions)
        {
            return extensions.Any(x => HasExtension(fileName, x));
        }

        private static bool HasPrefix(string fileName, string prefix)
        {
            return !string.IsNullOrEmpty(fileName) && Path.GetFileName(fileName).StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsNamed(string fileName, string name)
        {
            return !string.IsNullOrEmpty(fileName) && string.Equals(Path.GetFileName(fileName), name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
