/*
 * A storage command that asks IPilotStorage to refresh the attributes of files under an ECM item,
 * based on auto-fill settings. Visibility walks up the project item tree looking for an ECM
 * ancestor. Enablement checks edit access on the containing folder, then matches that folder
 * item's type name and the file extension against auto-fill settings stored as XML. Only path
 * selections are handled: the object-based checks return false and the object-based Invoke throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Properties;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.VirtualFileSystem.Utils;
using SystemSettingsKeys = Welletec.Pilot.Common.SystemSettingsKeys;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    class UpdateFilesAttributesCommand : IPilotStorageCommand
    {
        private readonly IPilotStorage _storage;
        protected readonly IContextWrapper _context;

        public UpdateFilesAttributesCommand(IPilotStorage storage, IContextWrapper context)
        {
            _storage = storage;
            _context = context;
        }

        public Guid CommandId 
        {
            get => CommandIds.UpdateFilesAttributes;
        }

        public string CommandName => CommandNames.UpdateFilesAttributes;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return Resources.UpdateFilesAttributes;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            // A path that fails any check makes the whole selection disabled, and the first path
            // whose extension matches a setting enables it. An empty selection, or one with no
            // match, returns false.
            foreach (var pathInfo in paths)
            {
                var parent = _storage.GetProjectItem(pathInfo.Path);
                if (parent == null)
                {
                    return false;
                }

                // For report.pdf, the extension ".pdf" becomes "pdf". A name without an extension
                // gives an empty string, which is not null and so passes the next check.
                var extentionWithoutDot = Path.GetExtension(pathInfo.Path)?.Replace(".", "");
                if (extentionWithoutDot == null)
                {
                    return false;
                }

                var parentFolder = parent.Parent;
                if (parentFolder == null)
                {
                    return false;
                }

                // Despite its name, this is the project item of the file's parent folder; parent
                // above is the file's own item.
                var grandParentObject = _storage.GetProjectItem(parentFolder.FullPath);

                if (grandParentObject == null)
                {
                    return false;
                }

                // Edit rights are checked on the parent folder, using its absolute path.
                var parentAbsolutePath = PathConverter.GetAbsolutePath(parentFolder.FullPath, _storage);
                if (!_storage.GetObjectAccess(parentAbsolutePath).HasFlag(AccessLevel.Edit))
                {
                    return false;
                }

                if (grandParentObject.IsEcm)
                {
                    // The direct cast throws InvalidCastException if the ECM item is not a
                    // StoredProjectItem.
                    StoredProjectItem parentProjectItem = (StoredProjectItem) grandParentObject;
                    ISettingValue autoFillSetting = _context.GetSettingsProvider().GetSettingValue(SystemSettingsKeys.DocsAutoFillFeatureKey);
                    var typeName = parentProjectItem.StorageItem.Type.Name;

                    // Each non-null entry of the setting's Common collection is a separate XML
                    // document deserialised into AutoFillSettings. Later entries are parsed only
                    // if earlier ones do not match.
                    foreach (var xmlSerializationData in autoFillSetting.Common)
                    {
                        if (xmlSerializationData == null) continue;
                        var xmlSerializer = new XmlSerializer(typeof(AutoFillSettings));
                        AutoFillSettings Settings;
                        try
                        {
                            using (StringReader stream = new StringReader(xmlSerializationData))
                            using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                            {
                                Settings = (AutoFillSettings)xmlSerializer.Deserialize(reader);
                            }
                        }
                        catch (InvalidOperationException)
                        {
                            // Malformed XML surfaces as InvalidOperationException from
                            // XmlSerializer and is reported as a PilotException with a localised
                            // message.
                            throw new PilotException(Resources.AutoFillSettingsParseError);
                        }

                        // True when a settings type with the same name as the ECM item's type has
                        // a field whose Extensions include the extension. For example, a type
                        // "Drawing" with a field listing "pdf" matches report.pdf.
                        var result = Settings.Types.Where(x => x.Name == typeName)
                            .Any(autoFillType => autoFillType.Fields
                            .Any(x => x.Extensions.Contains(extentionWithoutDot)));

                        if (result)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public bool IsEnabled(IEnumerable<IObject> objects)
        {
            return false;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            var pathInfos = paths as PathInfo[] ?? paths.ToArray();
            // Any folder in the selection hides the command.
            if (pathInfos.Any(x => x.IsDirectory))
            {
                return false;
            }

            // Every branch inside the body returns, so the result is decided by the first path
            // alone.
            foreach (var pathInfo in pathInfos)
            {
                if (pathInfo.IsEcm)
                {
                    return false;
                }

                var projectItem = _storage.GetProjectItem(pathInfo.Path);
                if (projectItem == null)
                {
                    return false;
                }

                // Climbs one level per pass, returning true at the first ECM ancestor and false at
                // the root or when an ancestor has no project item.
                while (true)
                {
                    var parentFolder = projectItem.Parent;

                    if (parentFolder == null)
                    {
                        return false;
                    }

                    var grandParentObject = _storage.GetProjectItem(parentFolder.FullPath);

                    if (grandParentObject == null)
                    {
                        return false;
                    }

                    if (grandParentObject.IsEcm)
                    {
                        return true;
                    }

                    projectItem = grandParentObject;
                }
            }

            return false;
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            return false;
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            _storage.UpdateFilesAttributes(paths);

            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }
    }
}
