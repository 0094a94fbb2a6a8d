/*
 * Versioned configuration update steps, each editing the configuration XmlDocument in place and
 * stating its version number through Version. Version 3 gives a database's single file archive an
 * Id and marks it writable; version 4 rewrites stored SafePassword values with ProtectedDataEx;
 * version 6 hands LDAP migration to the Core script of the same name; version 9 replaces each
 * administrator's SafePassword with a PasswordHash. Versions 4 and 9 skip a null Configuration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using Welletec.Pilot.Server.Core.UpdateScripts;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.DataProtection;
using log4net;

namespace Welletec.Pilot.Server.Config.UpdateScripts
{
    public class AddFileAcrhiveInfo : ConfigurationUpdateScript
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(AddFileAcrhiveInfo));

        public override int Version => 3;

        public override void Update(UpdateParameters updateParams)
        {
            XmlNode databases = updateParams.Configuration.SelectSingleNode(@"//Databases");
            if (databases != null)
            {
                foreach (XmlElement databaseElem in databases.ChildNodes)
                {
                    // Only databases with exactly one child are changed; the attributes edited are
                    // those of that child's first child.
                    if (databaseElem.ChildNodes.Count.Equals(1))
                    {
                        var attribs = databaseElem.ChildNodes[0].ChildNodes[0].Attributes;
                        XmlNode folder = attribs.GetNamedItem("Folder");
                        XmlNode id = attribs.GetNamedItem("Id");
                        // A missing Id gets a new attribute and an all-zero GUID is replaced; an
                        // Id that is not a GUID makes Guid.Parse throw FormatException.
                        if (id == null)
                        {
                            XmlAttribute folderIdAttribute = updateParams.Configuration.CreateAttribute("Id");
                            folderIdAttribute.Value = ExtractId(folder.Value).ToString();
                            attribs.Append(folderIdAttribute);
                        }
                        else if (Guid.Parse(id.Value) == Guid.Empty)
                        {
                            id.Value = ExtractId(folder.Value).ToString();
                        }
                        // Append replaces any existing IsWritable attribute, so the single archive
                        // ends with exactly one IsWritable="true".
                        XmlAttribute writableIdAttribute = updateParams.Configuration.CreateAttribute("IsWritable");
                        writableIdAttribute.Value = "true";
                        attribs.Append(writableIdAttribute);
                    }
                }
            }
        }

        /// <summary>
        /// Starts from a random GUID and replaces it only when the folder exists and holds exactly
        /// one *.pilotfa file; no marker, or several, keeps the random value.
        /// </summary>
        private static Guid ExtractId(string faFolder)
        {
            var id = Guid.NewGuid();
            var dir = new DirectoryInfo(faFolder);
            _logger.Info($"faFolder path - {faFolder}");
            if (dir.Exists)
            {
                _logger.Info($"files in directory - {dir.GetFiles().Length}");
                //  file extension ".pilotfa"
                var fileInfoList = dir.GetFiles("*.pilotfa").ToList();
                if (fileInfoList.Count == 1)
                {
                    _logger.Info($"<.pilotfa> marker file is found " + fileInfoList[0].Name + " in the folder " + dir.FullName);
                    // LastIndexOf cuts at the last dot, so "x.pilotfa" yields "x" and
                    // "a.b.pilotfa" yields "a.b".
                    var firstPointIndex = fileInfoList[0].Name.LastIndexOf('.');
                    // When parsing fails, TryParse sets id to Guid.Empty, so that value is logged
                    // and returned, not the random one.
                    if (!Guid.TryParse(fileInfoList[0].Name.Substring(0, firstPointIndex), out id))
                    {
                        _logger.Warn($"<.pilotfa> marker file is NOT parsed correctly with the result {id}");
                    }
                }
            }
            else
            {
                _logger.Info($"GUID {id} is constructed anew for FA in the folder {dir.FullName}");
            }
            return id;
        }
    }

    public class UpdateAdminLdapPasswords : ConfigurationUpdateScript
    {
        public override int Version => 4;

        public override void Update(UpdateParameters updateParams)
        {
            if (updateParams.Configuration != null)
            {
                UpdatePassword(updateParams.Configuration.SelectNodes(@"//ServerAdministrator"));
                UpdatePassword(updateParams.Configuration.SelectNodes(@"//LdapServer"));
            }
        }

        public static void UpdatePassword(XmlNodeList nodeList)
        {
            foreach (XmlNode node in nodeList)
            {
                // Nodes without a SafePassword attribute are left unchanged.
                XmlNode attribute = node.SelectSingleNode(@"@SafePassword");
                if (attribute != null)
                {
                    // convert to the latest form of saving user passwords
                    attribute.Value = ProtectedDataEx.ConvertToNewDataProtector(attribute.Value);
                }
            }
        }
    }

    class MigrateLdapSetting : ConfigurationUpdateScript
    {
        public override int Version => 6;

        public override void Update(UpdateParameters updateParams)
        {
            // The XPath and element name tell the Core script which nodes to migrate;
            // updateParams.Directory is passed along with the document.
            new Welletec.Pilot.Server.Core.UpdateScripts.ConfigurationUpdateScripts.MigrateLdapSetting().Update(updateParams.Configuration, updateParams.Directory, @"//LdapServer", "LdapServer");
        }
    }

    class S9_EncryptedPasswordToHashConversion : ConfigurationUpdateScript
    {
        public override int Version => 9;

        public override void Update(UpdateParameters updateParams)
        {
            if (updateParams.Configuration != null)
            {
                UpdatePassword(updateParams.Configuration.SelectNodes(@"//ServerAdministrator"));
            }
        }

        public static void UpdatePassword(XmlNodeList nodeList)
        {
            foreach (XmlNode node in nodeList)
            {
                XmlNode attribute = node.SelectSingleNode(@"@SafePassword");
                if (attribute != null)
                {
                    // remove encrypted password
                    node.Attributes.Remove(attribute as XmlAttribute);
                    // add password hash
                    XmlAttribute hashPasswordAttr = node.OwnerDocument.CreateAttribute("PasswordHash");
                    // The removed attribute object still holds its value, so it can be read after
                    // removal.
                    hashPasswordAttr.Value = ConvertEncryptedPasswordToHash(attribute.Value);
                    node.Attributes.Append(hashPasswordAttr);
                }
            }
        }

        private static string ConvertEncryptedPasswordToHash(string passwordAttributeValue)
        {
            // Base64-decodes, unprotects with LocalMachine scope, then hashes the plain text; a
            // malformed value throws and stops the loop with earlier nodes already changed.
            return PasswordEx.CreateHash(SecureStringEx.ConvertToUnsecureString(ProtectedDataEx.Unprotect(Convert.FromBase64String(passwordAttributeValue), DataProtectionScope.LocalMachine)));
        }
    }
}
