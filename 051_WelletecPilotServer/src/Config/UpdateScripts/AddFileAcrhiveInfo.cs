/*
 * Configuration update step for version 3. For each database element that has exactly one child,
 * it takes the first file archive under that child and makes sure the archive has an Id and
 * carries IsWritable="true". A missing Id, or one equal to Guid.Empty, is taken from a .pilotfa
 * marker file in the archive's folder, or is newly generated when no usable marker is found.
 * Databases without archives are skipped.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Welletec.Pilot.Transport;
using log4net;
using Npgsql;

namespace Welletec.Pilot.Server.Config.UpdateScripts
{
    public class AddFileAcrhiveInfo : ConfigurationUpdateScript
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(AddFileAcrhiveInfo));
        public override int Version => 3;

        public override void Update(UpdateParameters updateParams)
        {
            var databasesNodeList = updateParams.Configuration.SelectSingleNode("//Databases");
            if (databasesNodeList != null)
            {
                foreach (XmlElement db in databasesNodeList.ChildNodes)
                {
                    // Databases with zero children or more than one child are left untouched.
                    if (db.ChildNodes.Count.Equals(1))
                    {
                        XmlNode fileArchivesNode = db.ChildNodes[0];
                        XmlNodeList faNodeList = fileArchivesNode.ChildNodes;
                        if (faNodeList.Count == 0)
                            continue;
                        // Only the first archive of each database receives an Id and the writable
                        // flag, and any others stay as they are.
                        XmlAttributeCollection faNodeAttributes = faNodeList[0].Attributes;
                        //Folder attribute
                        XmlNode folderPathAttribute = faNodeAttributes.GetNamedItem("Folder");

                        XmlNode idAttribute = faNodeAttributes.GetNamedItem("Id");
                        if (idAttribute == null)
                        {
                            XmlAttribute faIdattribute = updateParams.Configuration.CreateAttribute("Id");
                            faIdattribute.Value = ExtractId(folderPathAttribute.Value).ToString();
                            faNodeAttributes.Append(faIdattribute);
                        }
                        else
                        {
                            // Guid.Parse throws if the existing Id is not a GUID, which stops the
                            // whole update.
                            var fileArchiveId = Guid.Parse(idAttribute.Value);
                            if (fileArchiveId == Guid.Empty)
                            {
                                idAttribute.Value = ExtractId(folderPathAttribute.Value).ToString();
                            }
                        }

                        //IsWritable attribute
                        XmlAttribute isWritableAttribute = updateParams.Configuration.CreateAttribute("IsWritable");
                        // The writable flag is set without checking the existing value, and Append
                        // replaces any IsWritable attribute already on the node.
                        isWritableAttribute.Value = "true";
                        faNodeAttributes.Append(isWritableAttribute);
                    }
                }
            }
        }

        /// <summary>
        /// Starts from a new random GUID and replaces it only when the folder exists and holds
        /// exactly one *.pilotfa file. Then the file name before its last dot is parsed, so
        /// "&lt;guid&gt;.pilotfa" yields that GUID. Guid.TryParse sets its output to Guid.Empty
        /// when it fails, so a marker name that does not parse results in Guid.Empty being logged
        /// and returned. No marker file, or more than one, keeps the random GUID.
        /// </summary>
        private static Guid ExtractId(string faFolder)
        {
            var faIdFromMarkerFile = Guid.NewGuid();
            var directoryInfo = new DirectoryInfo(faFolder);
            _logger.Info("faFolder path - " + faFolder);
            if (directoryInfo.Exists)
            {
                _logger.Info($"files in directory - {directoryInfo.GetFiles().Length}");
                var fileInfo = directoryInfo.GetFiles("*.pilotfa").ToList();
                if (fileInfo.Count == 1)
                {
                    _logger.Info($"<.pilotfa> marker file is found {fileInfo[0].Name} in the folder {directoryInfo.FullName}");
                    var indexOfLastDot = fileInfo[0].Name.LastIndexOf('.');
                    var parse = Guid.TryParse(fileInfo[0].Name.Substring(0, indexOfLastDot), out faIdFromMarkerFile);
                    if (!parse) _logger.Warn($"<.pilotfa> marker file is NOT parsed correctly with the result {faIdFromMarkerFile}");
                }
            }
            else
            {
                _logger.Info($"GUID {faIdFromMarkerFile} is constructed anew for FA in the folder {directoryInfo.FullName}");
            }

            return faIdFromMarkerFile;
        }
    }
}
