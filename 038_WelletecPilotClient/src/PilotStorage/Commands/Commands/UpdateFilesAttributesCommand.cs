/*
 * Updates file attributes for files stored under ECM document items. IsVisible shows the command
 * when a file is not itself ECM and some ancestor is. IsEnabled requires, for each path, Edit
 * access on the parent's object and, when the parent is ECM, a matching auto-fill rule from the
 * DocsAutoFillFeatureKey setting. Invoke hands the paths to the storage's UpdateFilesAttributes,
 * and object selections are refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Client.PilotStorage.Tools;
using Welletec.Pilot.Client.PilotStorage.VirtualFileSystem;

namespace Welletec.Pilot.Client.PilotStorage.Commands.Commands
{
    class UpdateFilesAttributesCommand : IPilotStorageCommand
    {
        private readonly IPilotStorage _storage;
        /// <summary>
        /// In this class it is read only in IsEnabled, to reach the settings provider.
        /// </summary>
        protected readonly IContextWrapper _context;

        public UpdateFilesAttributesCommand(IPilotStorage storage, IContextWrapper context)
        {
            _storage = storage;
            _context = context;
        }

        public Guid CommandId => CommandIds.UpdateFilesAttributes;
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
            // Every path must pass: the first failing path returns false, and an empty selection
            // returns true.
            foreach (var path in paths)
            {
                var pathToFileItem = _storage.GetProjectItem(path.Path);
                if (pathToFileItem == null)
                    return false;
                // For report.pdf, GetExtension gives .pdf and removing the dot leaves pdf, which
                // is the form compared against the rule extensions.
                var extension = Path.GetExtension(path.Path);
                extension = extension.Replace(".", "");

                var parent = pathToFileItem.Parent;
                if (parent == null)
                    return false;
                var parentItem = _storage.GetProjectItem(parent.FullPath);
                if (parentItem == null)
                    return false;

                var dirPath = parent.FullPath;
                var objectPath = PathConverter.GetAbsolutePath(dirPath, _storage);
                // Edit rights are checked on the object behind the parent folder, before any
                // auto-fill settings are read.
                if (!_storage.GetObjectAccess(objectPath).HasFlag(AccessLevel.Edit))
                    return false;

                // Only the immediate parent is tested for ECM here, so a file under a non-ECM
                // parent passes once the access check succeeds.
                if (parentItem.IsEcm)
                {
                    var storedProjectItem = parentItem as StoredProjectItem;
                    
                    // The setting is read again on every IsEnabled call and for every ECM parent
                    // in the selection.
                    var autoFillFeatureSetting = _context.GetSettingsProvider().GetSettingValue(SystemSettingsKeys.DocsAutoFillFeatureKey);

                    var type = storedProjectItem.StorageItem.Type.Name;

                    AutoFillSettings settings;

                    // Each non-null entry is a separate XML document, and each one must contain a
                    // matching rule. When there are no entries, the ECM check passes.
                    foreach (var content in autoFillFeatureSetting.Common)
                    {
                        if (content != null)
                        {
                            //deserialize settings content to autoFillSetting
                            XmlSerializer serializer = new XmlSerializer(typeof(AutoFillSettings));
                            try
                            {
                                using (StringReader reader = new StringReader(content))
                                {
                                    settings = (AutoFillSettings) serializer.Deserialize(reader);
                                }
                            }
                            catch (InvalidOperationException)
                            {
                                // A malformed entry makes IsEnabled throw a PilotException
                                // carrying the AutoFillSettingsParseError resource text instead of
                                // returning false.
                                throw new PilotException(Resources.AutoFillSettingsParseError);
                            }

                            // A rule matches when a type with the item's type name lists a field
                            // whose Extensions contain the extension. For a pdf file, if no such
                            // field lists pdf, the command is disabled.
                            if (!settings.Types.Where(x => x.Name == type)
                                .Any(autoFillType =>
                                    autoFillType.Fields.Any(x => x.Extensions.Contains(extension))))
                                return false;
                        }
                    }
                }
            }
            return true;
        }

        public bool IsEnabled(IEnumerable<IObject> objects)
        {
            return false;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            // Any directory in the selection hides the command before individual files are
            // examined.
            var infos = paths as PathInfo[] ?? paths.ToArray();
            if (infos.Any(x => x.IsDirectory))
                return false;

            // Every branch of the upward walk returns, so only the first file decides the result,
            // and an empty selection falls through to false.
            foreach (var pathInfo in infos)
            {
                if (pathInfo.IsEcm)
                    return false;


                var pathToFileItem = _storage.GetProjectItem(pathInfo.Path);
                if (pathToFileItem == null)
                    return false;

                while (true)
                {
                    var parent = pathToFileItem.Parent;
                    if (parent == null)
                        return false;
                    var parentItem = _storage.GetProjectItem(parent.FullPath);
                    if (parentItem == null)
                        return false;
                    // The first ECM ancestor at any depth makes the command visible, whereas
                    // IsEnabled looks only at the immediate parent.
                    if (parentItem.IsEcm)
                        return true;
                    pathToFileItem = parentItem;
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
