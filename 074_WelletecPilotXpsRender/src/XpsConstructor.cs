/*
 * Builds an XPS file from image files in three steps: Create stores the target name and a fresh
 * path list, AddPage appends image paths, and Close writes the package. AddPage needs Create first
 * because the list is made there, and after a successful Close the list is null again.
 * OxpsContants supplies OpenXPS schema strings in place of the base values.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Xml.Serialization;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender
{
    internal class OxpsContants : XpsConstants
    {
        public override string XpsXmlns { get { return OPEN_XPS_XMLN; } }

        public override string TypeFixedPresentation
        {
            get { return "http://schemas.openxps.org/oxps/v1.0/fixedrepresentation"; }
        }

        public override string TypeSignatureDefinitions
        {
            get { return "http://schemas.openxps.org/oxps/v1.0/signature-definitions"; }
        }
    }

    public class XpsConstructor
    {
        private string _fileName;
        private List<string> _imagesPath;

        public void Create(string fileName)
        {
            _fileName = fileName;
            _imagesPath = new List<string>();
        }

        public void AddPage(string image)
        {
            _imagesPath.Add(image);
        }

        public void Close()
        {
            // Close does nothing before Create, when no pages were added, or after a successful
            // Close.
            if (_fileName == null || _imagesPath == null || _imagesPath.Count == 0)
                return;

            // Package.Open with FileMode.CreateNew fails if the file exists, so any old file is
            // deleted first.
            DeleteFile(_fileName);

            var package = Package.Open(_fileName, FileMode.CreateNew, FileAccess.ReadWrite);
            XpsDocument xpsDocument = null;
            try
            {
                xpsDocument = new XpsDocument(package);
                var exporter = new XpsExporter();
                exporter.AddImagesToXpsDocument(_imagesPath, xpsDocument, true);

                var fixedDocInfo = new FixedDocInfo { FixedDocContents = new List<FixedDocContent>() };
                fixedDocInfo.FixedDocContents.Add(new FixedDocContent { Name = "converted_image", Metadata = "all_pages" });
                var xmlSerializer = new XmlSerializer(typeof(FixedDocInfo));
                // Adds a FixedDocInfo.xml part with a custom content type, holding one entry named
                // converted_image with metadata all_pages.
                using (Stream stream = XpsTools.GetStreamInPackage(package, "/FixedDocInfo.xml", "/FixedDocInfo.xml", "application/x-welletec.fixeddocinfo+xml", true))
                {
                    using (StreamWriter streamWrite = new StreamWriter(stream))
                    {
                        xmlSerializer.Serialize(streamWrite, fixedDocInfo);
                        streamWrite.Flush();
                    }
                }
            }
            finally
            {
                // Both objects are closed in finally, so the file is released even when writing
                // fails, and the document is closed before its package.
                if (xpsDocument != null)
                    xpsDocument.Close();
                package.Close();
            }
            // This line is reached only on success, so a failed Close keeps the page list.
            _imagesPath = null;
        }

        public static void DeleteFile(string fileName)
        {
            if (File.Exists(fileName))
            {
                // Clearing the attributes first lets File.Delete remove a read-only file.
                File.SetAttributes(fileName, FileAttributes.Normal);
                File.Delete(fileName);
            }
        }

        public void CreateXpsFromImage(string tempFilePath, string imagePath)
        {
            Create(tempFilePath);
            AddPage(imagePath);
            Close();
        }
    }    
}
