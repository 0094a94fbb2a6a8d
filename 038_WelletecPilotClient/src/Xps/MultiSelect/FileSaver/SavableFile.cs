/*
 * Describes a file chosen for saving: the stored INFile plus a sanitized name split into base name
 * and extension. Subclasses mark a document file, an ordinary file, or a signature carrying its
 * CadesType, and DocumentFileSaveProvider uses these types to decide how each file is saved.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.XpsRender.Tools;
using System.IO;

namespace Welletec.Pilot.Client.Xps.MultiSelect.FileSaver
{
    public abstract class SavableFile
    {
        public string Postfix { get; set; } = string.Empty;

        protected SavableFile(INFile file, string fullName)
        {
            File = file;

            string validFileName = IoUtils.GetValidFileName(fullName);
            NameWithoutExtension = Path.GetFileNameWithoutExtension(validFileName);
            Extension = Path.GetExtension(validFileName);
        }

        /// <summary>
        /// Postfix goes between the base name and the extension: for a sanitized name plan.pdf and
        /// Postfix _2, FullName is plan_2.pdf.
        /// </summary>
        public string FullName => NameWithoutExtension + Postfix + Extension;

        public INFile File { get; }

        public string NameWithoutExtension { get; }

        public string Extension { get; }
    }

    public class DocumentSavableFile : SavableFile
    {
        public DocumentSavableFile(INFile file, string fullName)
            : base(file, fullName)
        {
        }
    }

    public class CommonSavableFile : SavableFile
    {
        public CommonSavableFile(INFile file, string fullName)
            : base(file, fullName)
        {
        }
    }

    public class SignatureSavableFile : SavableFile
    {
        public CadesType CadesType { get; }

        public SignatureSavableFile(INFile file, CadesType cadesType, string fullName)
            : base(file, fullName)
        {
            CadesType = cadesType;
        }
    }
}
