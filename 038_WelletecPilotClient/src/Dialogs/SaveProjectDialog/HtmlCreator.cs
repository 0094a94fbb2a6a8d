/*
 * Builds a static HTML site for an exported project tree. Each folder, starting with the project,
 * gets an index page made from an embedded template that lists its subfolders and documents. The
 * public GetHtml stores export-wide settings in fields, then the private GetHtml walks folders
 * recursively. For each folder it fills page placeholders as text, parses the result as XML,
 * clones the folder and document blocks once per child, and writes the page to IndexPagePath.
 * Alongside each page it writes the stylesheet, icons, logo and thumbnails into a _data subfolder,
 * and it can link documents to files in the project's source-files folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportGostEntities;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.Interfaces;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog
{
    internal class HtmlCreator : IHtmlCreator
    {
        /// <summary>
        /// Names of embedded resources, matched by suffix in GetResourceStream.
        /// SOURCE_FILES_FOLDER_NAME is different: it is compared with InternalTypeName to recognise
        /// the source-files folder.
        /// </summary>
        private const string TEMPLATE_PAGE_PATH = "ExportIndexPage.html";
        private const string PDF_ICON = "ExportPdfLogo.png";
        private const string EMPTY_DOC_ICON = "EmptyDocument.png";
        private const string PAGE_STYLE = "ExportCssStyle.css";
        private const string SHORTCUT_ICON_FILE = "shortcut.svg";
        private const string SOURCE_FILES_FOLDER_NAME = "_sourceFiles";

        /// <summary>
        /// Placeholders in the page template, filled by plain string Replace. ReplaceTags fills the
        /// page-level ones, and the per-entry ones are filled on copies of the folder and document
        /// blocks.
        /// </summary>
        private const string PILOT_TITLE = "@pilot_title@";
        private const string PILOT_LOGO = "@pilot_logo@";
        private const string PILOT_PROJECT_TITLE = "@pilot_project_title@";
        private const string PILOT_UPDATE = "@pilot_upload@";
        private const string PILOT_COPYRIGHT_YEAR = "@pilot_copyright_year@";
        private const string PILOT_COMPANYNAME = "@pilot_companyname@";
        private const string PILOT_URL = "@pilot_url@";
        private const string PILOT_PROJECT_TITLE_URL = "@pilot_project_title_url@";
        private const string PILOT_FOLDER_NAME = "@pilot_folder_name@";
        private const string PILOT_FOLDER_URL = "@pilot_folder_url@";
        private const string PILOT_FOLDER_ICON = "@pilot_folder_icon@";
        private const string PILOT_DOCUMENT_NAME = "@pilot_document_name@";
        private const string PILOT_DOCUMENT_URL = "@pilot_document_url@";
        private const string PILOT_DOCUMENT_THUMBNAIL = "@pilot_document_thumbnail@";
        private const string PILOT_CHILDREN_COUNT = "@pilot_children_count@";
        private const string PILOT_SOURCE_FILE_URL = "@pilot_source_file_url@";
        private const string PILOT_SOURCE_FILE_NAME = "@pilot_source_file_name@";
        private const string SHORTCUT_VISIBILITY = "@shortcut_visibility@";

        /// <summary>
        /// Subfolder, next to each page, that receives the stylesheet, icons, logo and thumbnails.
        /// START_PAGE is the page name used when linking to a subfolder.
        /// </summary>
        internal const string DATA_FOLDER = "_data";
        internal const string START_PAGE = "_start.html";

        /// <summary>
        /// Export-wide state set once by the public GetHtml and read by the recursive private
        /// methods, so it holds for every folder page of one export.
        /// </summary>
        private String _projectName;
        private String _organizationName;
        private String _organizationWebsite;
        private string _rootFolder;
        private string _companyLogo;
        private CancellationToken _cancellationToken;
        private IProgressListener _progressListener;
        private string _rootPage;
        private bool _includeSourceFile;
        private ExportObjectGost _project;

        /// <summary>
        /// Entry point that must run before the private members, because they read the fields it
        /// sets. _rootPage is the project page that every folder page links back to.
        /// </summary>
        public void GetHtml(ExportObjectGost exportObjectGost, string organizationName, string organizationWebsite, 
            string companyLogo, CancellationToken token, IProgressListener progressListener, bool includeSourceFile = false)
        {
            
            _includeSourceFile = includeSourceFile;
            _progressListener = progressListener;
            _project = exportObjectGost;
            _projectName = exportObjectGost.StorageObject.GetTitle();
            _organizationName = organizationName;
            _organizationWebsite = organizationWebsite;
            _rootPage = exportObjectGost.IndexPagePath;
            _rootFolder = Path.Combine(exportObjectGost.LocationPath, exportObjectGost.LocationName);
            _cancellationToken = token;
            if (companyLogo != null)
            {
                var fullLogoPath = new Uri(companyLogo).LocalPath;
                if (File.Exists(fullLogoPath))
                {
                    _companyLogo = fullLogoPath;
                }
            }
            GetHtml(exportObjectGost);
        }

        /// <summary>
        /// Writes one folder page and then recurses into the subfolders, so a parent's page is
        /// written before its children's pages.
        /// </summary>
        private void GetHtml(ExportObjectGost exportObjectGost)
        {
            // Checked once per folder. Cancelling stops before the next page is written, and pages
            // already written stay on disk.
            if (_cancellationToken.IsCancellationRequested)
            {
                return;
            }
           
            if (exportObjectGost.InternalTypeName == SOURCE_FILES_FOLDER_NAME ||
                exportObjectGost.StorageObject.Type.IsService)
            {
                return;
            }
            _progressListener.IncrementProgress(Resources.GeneratingHtml + Environment.NewLine + exportObjectGost.StorageObject.GetTitle());
            string template;

            // The template is read afresh for each folder, because ReplaceTags and ProcessHtml
            // change its text and tree.
            using (var stream = GetResourceStream(TEMPLATE_PAGE_PATH))
            {
                using (var reader = new StreamReader(stream))
                {
                    template = reader.ReadToEnd();
                }
            }
            // Placeholders are replaced in the raw text before parsing. Titles are HTML-encoded
            // and then passed through XmlConvert.EncodeName, which turns characters such as '&'
            // and ';' into _xHHHH_ escapes so the text still parses as XML.
            ReplaceTags(exportObjectGost, ref template);
            var html = XElement.Parse(template);
            ProcessHtml(html, exportObjectGost);

            using (var sw = new StreamWriter(exportObjectGost.IndexPagePath, false))
            {
                // DecodeName turns those _xHHHH_ escapes back, so the written file holds the
                // HTML-encoded titles. An existing file is overwritten.
                sw.Write(XmlConvert.DecodeName(html.ToString()));
            }

            // Documents get no page of their own, since they are listed in the folder page. Here
            // progress only advances once per document.
            foreach (var doc in exportObjectGost.Children.Document)
            {
                _progressListener.IncrementProgress(Resources.GeneratingHtml + Environment.NewLine +
                                                   Path.GetFileNameWithoutExtension(doc.FileName));
            }
            foreach (var folder in exportObjectGost.Children.Folder)
            {
                GetHtml(folder);
            }
        }

        /// <summary>
        /// Finds an embedded resource by name suffix, because manifest names carry a namespace
        /// prefix. First throws if no name matches, and the caller owns the returned stream.
        /// </summary>
        private Stream GetResourceStream(string resourceName)
        {
            var assembly = Assembly.GetExecutingAssembly();

            var resourceNames = assembly.GetManifestResourceNames();
            return assembly.GetManifestResourceStream(resourceNames.First(x => x.EndsWith(resourceName)));
        }

        /// <summary>
        /// Finds the documentsContent and foldersContent containers and the first document and
        /// folder block inside each, renders one string per child, then rebuilds the containers.
        /// The template must contain both containers and both blocks.
        /// </summary>
        private void ProcessHtml(XElement html, ExportObjectGost exportObjectGost)
        {
            var docsContainer = GetDocsContainer(html);
            var docTemplate = GetDocTemplate(docsContainer);

            var foldersContainer = GetFoldersContainer(html);
            var folderTemplate = GetFolderTemplate(foldersContainer);
            var docsStr = new List<string>();
            var dirsStr = new List<string>();

            foreach (var doc in exportObjectGost.Children.Document)
            {
                if(doc.StorageObject.Type.IsService)
                    continue;
                docsStr.AddRange(ProcessFiles(doc, docTemplate));
            }

            foreach (var folder in exportObjectGost.Children.Folder)
            {
                if(folder.InternalTypeName == SOURCE_FILES_FOLDER_NAME || folder.StorageObject.Type.IsService)
                    continue;
                dirsStr.AddRange(ProcessFolders(folder, folderTemplate));
            }
            // The sample blocks are removed and any text left in the containers is cleared before
            // the rendered entries are added. Only real children appear, and each list keeps its
            // child order.
            folderTemplate.Remove();
            docTemplate.Remove();
            docsContainer.SetValue(string.Empty);
            foldersContainer.SetValue(string.Empty);
            foreach (var s in dirsStr)
            {
                foldersContainer.Add(XElement.Parse(s));
            }
            foreach (var s in docsStr)
            {
                docsContainer.Add(XElement.Parse(s));
            }
        }

        /// <summary>
        /// Fills the page-wide placeholders and writes the logo, shortcut icon and stylesheet into
        /// _data under the current object's directory. File.Create does not create _data, so that
        /// folder must already exist.
        /// </summary>
        private void ReplaceTags(ExportObjectGost exportObjectGost, ref string template)
        {
            template = template.Replace(PILOT_TITLE, XmlConvert.EncodeName(WebUtility.HtmlEncode(exportObjectGost.StorageObject.GetTitle())));
            template = template.Replace(PILOT_PROJECT_TITLE, XmlConvert.EncodeName(WebUtility.HtmlEncode(_projectName)));
            template = template.Replace(PILOT_UPDATE, DateTime.Now.Date.ToShortDateString());
            template = template.Replace(PILOT_COPYRIGHT_YEAR, DateTime.Now.Year.ToString());
            template = template.Replace(PILOT_COMPANYNAME, XmlConvert.EncodeName(WebUtility.HtmlEncode(_organizationName)));
            template = template.Replace(PILOT_URL, XmlConvert.EncodeName(WebUtility.HtmlEncode(_organizationWebsite)));

            // Link back to the project page, relative to this page's directory. E.g. a root page
            // C:\Exp\Proj\_start.html seen from C:\Exp\Proj\Sub gives ..\_start.html.
            var projectTitleUrl = GetRelativePath(_rootPage, Path.GetDirectoryName(exportObjectGost.IndexPagePath));
            template = template.Replace(PILOT_PROJECT_TITLE_URL, projectTitleUrl);
            if (!String.IsNullOrEmpty(_companyLogo))
            {
                // Stored as "logo" plus the original extension, so brand.png becomes
                // _data/logo.png. It is copied with overwrite for each folder page.
                var logoPath = $"{DATA_FOLDER}/{"logo"}{Path.GetExtension(_companyLogo)}";
                template = template.Replace(PILOT_LOGO, logoPath);
                File.Copy(_companyLogo, Path.Combine(exportObjectGost.LocationPath, exportObjectGost.LocationName, logoPath), true);
            }
            // Written anew for every folder page, overwriting any earlier copy.
            using (var fs = File.Create(Path.Combine(exportObjectGost.LocationPath, exportObjectGost.LocationName, DATA_FOLDER, SHORTCUT_ICON_FILE)))
            {
                var stream = GetResourceStream(SHORTCUT_ICON_FILE);
                stream.Seek(0, SeekOrigin.Begin);
                stream.CopyTo(fs);
            }

            using (var fs = File.Create(Path.Combine(exportObjectGost.LocationPath, exportObjectGost.LocationName,
                DATA_FOLDER, "style.css")))
            {
                var stream = GetResourceStream(PAGE_STYLE);
                stream.Seek(0, SeekOrigin.Begin);
                stream.CopyTo(fs);
            }
        }

        /// <summary>
        /// Matches on a substring of the class attribute, so class "x documentsContent" also
        /// qualifies. Returns null if no div matches.
        /// </summary>
        private XElement GetDocsContainer(XElement html)
        {
            return html.Descendants("div")
                    .FirstOrDefault(t => t.Attribute("class") != null && t.Attribute("class").Value.Contains("documentsContent"));
        }

        private XElement GetFoldersContainer(XElement html)
        {
            return html.Descendants("div")
                .FirstOrDefault(t => t.Attribute("class") != null && t.Attribute("class").Value.Contains("foldersContent"));
        }

        /// <summary>
        /// Unlike the containers, the block is matched by exact class value and only among direct
        /// children.
        /// </summary>
        private XElement GetDocTemplate(XElement docsContainer)
        {
            return docsContainer.Elements().FirstOrDefault(el => el.Name == "div" 
                                                                 && el.Attribute("class") != null
                                                                 && el.Attribute("class").Value == "document");
        }

        private XElement GetFolderTemplate(XElement foldersContainer)
        {
            return foldersContainer.Elements().FirstOrDefault(el => el.Name == "div" 
                                                                    && el.Attribute("class") != null
                                                                    && el.Attribute("class").Value == "folder");
        }

        /// <summary>
        /// Finds the source-file link inside a document block so it can be removed when the
        /// document has no source object.
        /// </summary>
        private XElement GetSourceLinkElement(XElement document)
        {
            return document.Elements().FirstOrDefault(el => el.Name == "a" 
                                                                 && el.Attribute("class") != null
                                                                 && el.Attribute("class").Value == "sourceLink");
        }

        /// <summary>
        /// Renders one subfolder entry whose link points to the subfolder's start page, relative to
        /// the page being built.
        /// </summary>
        private IEnumerable<string> ProcessFolders(Folder folder, XElement folderTemplate)
        {
            string folderHtml = folderTemplate.ToString().Replace(PILOT_FOLDER_NAME, XmlConvert.EncodeName(WebUtility.HtmlEncode(folder.StorageObject.GetTitle())));
            folderHtml = folderHtml.Replace(PILOT_FOLDER_URL, $"{EscapeSymbols(folder.LocationName)}/{START_PAGE}");
            string count = "";
            // If either child list is null, the sum is null and the test is false. E.g. 2 folders
            // and 3 documents give "5", while no children leave the count empty.
            if (folder.Children.Folder?.Count + folder.Children.Document?.Count > 0)
            {
                count = (folder.Children.Folder?.Count + folder.Children.Document?.Count).ToString();
            }

            folderHtml = folderHtml.Replace(PILOT_CHILDREN_COUNT, count);
            // The type icon bytes are saved as LocationName.svg in _data. The file name on disk is
            // unescaped, and the URL is escaped.
            var icon = folder.StorageObject.Type?.Icon;
            if (icon != null)
            {
                var path = $"{Path.Combine(folder.LocationPath, DATA_FOLDER)}/{folder.LocationName}.svg";
                SaveIcon(icon, path);
                folderHtml = folderHtml.Replace(PILOT_FOLDER_ICON, $"{DATA_FOLDER}/{EscapeSymbols(folder.LocationName)}.svg");
            }
            // Clears the icon placeholder when there was no icon; after a replacement nothing is
            // left to clear.
            folderHtml = folderHtml.Replace(PILOT_FOLDER_ICON, string.Empty);
            // Folder entries never show the shortcut marker.
            folderHtml = folderHtml.Replace(SHORTCUT_VISIBILITY, "none");
            yield return folderHtml;
        }

        /// <summary>
        /// A document without a file name gives one entry, and otherwise each file gives one entry
        /// except signature files.
        /// </summary>
        private IEnumerable<string> ProcessFiles(Document document, XElement docTemplate)
        {
            // Deep copy through a string round trip, so removing the source link does not alter
            // the shared template used for later documents.
            var docTemplateCopy = XElement.Parse(docTemplate.ToString());
            var sourceObj = GetSourceObject(document);
            // With no source object, the link element is removed, and its source placeholders go
            // with it.
            if (sourceObj == null)
            {
                var sourceLinkElement = GetSourceLinkElement(docTemplateCopy);
                sourceLinkElement?.Remove();
            }
            // Document with no file: one entry with an empty link and the generic empty-document
            // image, copied into _data only if it is not already there.
            if (string.IsNullOrEmpty(document.FileName))
            {
                var docDecription =
                    docTemplateCopy.ToString().Replace(PILOT_DOCUMENT_NAME,
                        XmlConvert.EncodeName(WebUtility.HtmlEncode(document.StorageObject.GetTitle()))); ;
                docDecription = docDecription.Replace(PILOT_DOCUMENT_URL, "");

                var imagePath = Path.Combine(document.LocationPath, DATA_FOLDER, EMPTY_DOC_ICON);

                if (!File.Exists(imagePath))
                {
                    using (var fs = File.Create(
                        imagePath))
                    {
                        var stream = GetResourceStream(EMPTY_DOC_ICON);
                        stream.Seek(0, SeekOrigin.Begin);
                        stream.CopyTo(fs);
                    }
                }

                if (sourceObj != null)
                {
                    ProcessSourceObject(sourceObj, ref docDecription, document.LocationPath);
                }
                docDecription =
                    docDecription.Replace(PILOT_DOCUMENT_THUMBNAIL, $"{DATA_FOLDER}/{EMPTY_DOC_ICON}");
                docDecription = docDecription.Replace(SHORTCUT_VISIBILITY, document.IsShortCut ? "inline" : "none");
                yield return docDecription;
            }
            else
            {
                
                foreach (var file in document.Files.File)
                {
                    // Skips files whose source name, or file name when there is no source, ends in
                    // .sig. E.g. plan.pdf and plan.pdf.sig give one entry.
                    if((file.Source?.Name ?? file.FileName).EndsWith(".sig"))
                        continue;
                    var docDecription =
                        docTemplateCopy.ToString().Replace(PILOT_DOCUMENT_NAME,
                            XmlConvert.EncodeName(WebUtility.HtmlEncode(document.StorageObject.GetTitle()))); ;
                    docDecription = docDecription.Replace(PILOT_DOCUMENT_URL, EscapeSymbols(Path.GetFileName(file.FileName)));
                    if (sourceObj != null)
                    {
                        ProcessSourceObject(sourceObj, ref docDecription, document.LocationPath);
                    }
                    docDecription = docDecription.Replace(SHORTCUT_VISIBILITY, document.IsShortCut ? "inline" : "none");
                    // Thumbnails are filled only for XPS-like and PDF-like files; for other types
                    // the placeholder stays in the text.
                    ProcessThumbnails(file.FileName, document, ref docDecription);
                    yield return docDecription;
                }
            }
        }
        
        /// <summary>
        /// Builds the link from the current page to the source file. It takes the source path
        /// relative to the export root and prefixes it with the path from this page up to the root
        /// page's directory.
        /// </summary>
        private void ProcessSourceObject(ExportObjectGost sourceObj, ref string docDecription, string locationPath)
        {
            var sourcceSubFolder = Path.GetDirectoryName(sourceObj.LocationPath);
            var srcePath =  EscapeSymbols(Path.GetFileName(sourceObj.LocationPath));
            var newSource = GetRelativePath(Path.Combine(sourcceSubFolder, srcePath, EscapeSymbols(sourceObj.LocationName)), _rootFolder);
            // E.g. a relative root page path ..\_start.html gives newRoot "..", so the link climbs
            // one level before descending into the source folder.
            var newRoot = Path.GetDirectoryName(GetRelativePath(_rootPage, locationPath));
            if (newRoot != null)
            {
                var href = Path.Combine(newRoot, newSource);
                docDecription =
                    docDecription.Replace(PILOT_SOURCE_FILE_URL, href);
            }
            // The shown name is HTML-encoded but, unlike titles, not XML-name-encoded.
            docDecription = docDecription.Replace(PILOT_SOURCE_FILE_NAME, WebUtility.HtmlEncode(sourceObj.LocationName));
        }

        /// <summary>
        /// Only when source files are included: takes the first Source relation and searches every
        /// descendant of the project's top-level source-files folder for its target id. Returns
        /// null on any miss.
        /// </summary>
        private ExportObjectGost GetSourceObject(ExportObjectGost exportObjectGost)
        {
            if (!_includeSourceFile || !exportObjectGost.StorageObject.Relations.Any())
            {
                return null;
            }
            var rel = exportObjectGost.StorageObject.Relations.FirstOrDefault(x => x.Type == RelationType.Source);
            if (rel.TargetId == Guid.Empty)
            {
                return null;
            }
            var folder = _project.Children.Folder.FirstOrDefault(x => x.InternalTypeName == SOURCE_FILES_FOLDER_NAME);
            if (folder == null)
            {
                return null;
            }
            return folder.GetAllDescendants().FirstOrDefault(s => s.Id.Equals(rel.TargetId));
        }

        /// <summary>
        /// Disk name and URL differ only by escaping. E.g. "a b.pdf" gives _data/a b.pdf.png on
        /// disk and _data/a%20b.pdf.png in the link, both under the document's directory.
        /// </summary>
        private void ProcessThumbnails(string file, Document document, ref string docDecription)
        {
           // Any exception is swallowed so one file cannot stop the page. The entry then keeps its
           // thumbnail placeholder unless it was already replaced.
           try
           {
                var filePath = Path.Combine(document.LocationPath, Path.GetFileName(file));
                var thumbnailFileName = $"{DATA_FOLDER}/{Path.GetFileName(file)}.png";
                
                var thumbnailFileUrl = $"{DATA_FOLDER}/{EscapeSymbols(Path.GetFileName(file))}.png";
                string thumbnailPath =
                    Path.Combine(document.LocationPath, thumbnailFileName);
                if (FileExtensionHelper.IsXpsAlike(filePath))
                {
                    docDecription = ProccesXpsThumbnail(docDecription, filePath, thumbnailFileUrl, thumbnailPath);
                }
                else if (FileExtensionHelper.IsPdfAlike(filePath))
                {
                    docDecription = ProccesPdfThumbnail(docDecription, filePath, thumbnailFileUrl, thumbnailPath);
                }
            }
            catch (Exception)
            {
                //ignore
            }
            
        }

        /// <summary>
        /// If extracting the embedded thumbnail fails, the PDF icon is written instead. Either way
        /// the entry points at the same thumbnail URL.
        /// </summary>
        private string ProccesPdfThumbnail(string docDecription, string filePath, string thumbnailFileUrl, string thumbnailPath)
        {
            try
            {
                using (var fs = File.Create(thumbnailPath))
                {
                    ThumbnailGenerator.ExtractLargeThumbnail(filePath, fs);
                }
            }
            catch (Exception)
            {
                MakePdfIconThumbnail(thumbnailPath);
            }
            docDecription = docDecription.Replace(PILOT_DOCUMENT_THUMBNAIL, thumbnailFileUrl);
            return docDecription;
        }

        /// <summary>
        /// Deletes any partly written thumbnail and writes the embedded PDF icon in its place.
        /// </summary>
        private void MakePdfIconThumbnail(string thumbnailPath)
        {
            if (File.Exists(thumbnailPath))
            {
                File.Delete(thumbnailPath);
            }
            using (var fs = File.Create(thumbnailPath))
            {
                var stream = GetResourceStream(PDF_ICON);
                stream.Seek(0, SeekOrigin.Begin);
                stream.CopyTo(fs);
            }
        }

        /// <summary>
        /// Exceptions from the extractor propagate to ProcessThumbnails, which ignores them.
        /// </summary>
        private static string ProccesXpsThumbnail(string docDecription, string filePath, string thumbnailFileUrl, string thumbnailPath)
        {
            XpsThumbnailExtractor.ExtractThumbnail(filePath, thumbnailPath, 1000, 1000);
            docDecription = docDecription.Replace(PILOT_DOCUMENT_THUMBNAIL, thumbnailFileUrl);
            return docDecription;
        }
        /// <summary>
        /// Returns filespec relative to folder, with platform separators and URI escapes undone.
        /// Without the trailing separator, Uri would treat the last folder segment as a file and
        /// resolve from its parent. E.g. C:\Exp\Proj\_start.html from C:\Exp\Proj\Sub gives
        /// ..\_start.html.
        /// </summary>
        internal static string GetRelativePath(string filespec, string folder)
        {
            Uri pathUri = new Uri(filespec);
            // Folders must end in a slash
            if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                folder += Path.DirectorySeparatorChar;
            }
            Uri folderUri = new Uri(folder);
            return Uri.UnescapeDataString(folderUri.MakeRelativeUri(pathUri).ToString().Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Overwrites any existing file at path.
        /// </summary>
        private void SaveIcon(byte[] bytes, string path)
        {
            System.IO.File.WriteAllBytes(path, bytes);
        }

        /// <summary>
        /// Percent-encodes spaces and URL-special characters one by one so names can go into href
        /// values. E.g. "Plan A#2" becomes Plan%20A%232, and "50%" becomes 50%25. Characters
        /// outside the pattern, such as letters, digits and '.', pass through.
        /// </summary>
        private string EscapeSymbols(string input)
        {
            var myRegex = new Regex(@" |\#|\$|\%|\&|\@|\`|\/|\:|\;|\<|\=|\>|\?|\[|\\|\]|\^|\{|\||\}|\~|\""|\'|\+|\,");
            MatchEvaluator myEvaluator = new MatchEvaluator((match) =>
            {
                switch (match.Value)
                {
                    case " ":
                        return "%20";
                    case "#":
                        return "%23";
                    case "$":
                        return "%24";
                    case "%":
                        return "%25";
                    case "&":
                        return "%26";
                    case "@":
                        return "%40";
                    case "`":
                        return "%60";
                    case @"/":
                        return "%2F";
                    case ":":
                        return "%3A";
                    case ";":
                        return "%3B";
                    case "<":
                        return "%3C";
                    case "=":
                        return "%3D";
                    case ">":
                        return "%3E";
                    case "?":
                        return "%3F";
                    case @"[":
                        return "%5B";
                    case @"\":
                        return "%5C";
                    case @"]":
                        return "%5D";
                    case "^":
                        return "%5E";
                    case "{":
                        return "%7B";
                    case "|":
                        return "%7C";
                    case "}":
                        return "%7D";
                    case "~":
                        return "%7E";
                    case "\"":
                        return "%22";
                    case "'":
                        return "%27";
                    case "+":
                        return "%2B";
                    case ",":
                        return "%2C";
                    default:
                        // Every alternative in the pattern has a case, so this is reached only if
                        // the pattern and the cases get out of step.
                        throw new Exception("Unexpected match!");
                }

            });
            return myRegex.Replace(input, myEvaluator);
        }
    }
}
