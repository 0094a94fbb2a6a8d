/*
 * Automatically publishes and commits storage files after they are closed, using the
 * OpenCloseQueue base and the auto-publishing setting. Only files opened with a non-zero handle
 * that are not read-only are accepted on open. When a file closes, it is published if it is
 * NotCheckedOut, the publish command allows it, and a mountable ancestor's type name is listed in
 * the setting with a matching extension or with no extensions. Publishing is throttled: no file is
 * ready until more than five seconds have passed since the last publish. The setting is parsed at
 * construction and again on each change notification, until Dispose unsubscribes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings;
using Welletec.Pilot.Client.PilotStorage.Queues;
using Welletec.Pilot.Client.PilotStorage.VirtualFileSystem;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Client.PilotStorage.Commands.Commands
{
    internal class PublishController : OpenCloseQueue, ISettingsListener
    {
        private readonly IPilotStorageCommand _publishCommand;
        private readonly IPilotStorage _storage;
        private readonly ISettingsProvider _settingsProvider;

        /// <summary>
        /// Maps a type name to lower-case extensions that start with a dot; an empty list means
        /// every extension of that type is published. The keys use the default string comparison,
        /// so type names must match exactly, including case.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<string>> _extensionsToPublish =
            new ConcurrentDictionary<string, List<string>>();

        /// <summary>
        /// UTC time of the last publish. MinValue lets the first file pass the five-second gate at
        /// once.
        /// </summary>
        private DateTime _lastPublishTime = DateTime.MinValue;

        public PublishController(IExceptionListener exceptionListener, IPilotStorage storage, IPrioritizedQueue prioritizedQueue, ISettingsProvider settingsProvider)
            : base(exceptionListener, prioritizedQueue)
        {
            _publishCommand = new PublishAndCommitCommand(new CommitCommand(storage), new PublishCommand(storage), storage);
            _storage = storage;
            _settingsProvider = settingsProvider;
            _settingsProvider.Subscribe(SettingsFeatures.DefaultSettingsFeatures.AutoPublishingFeatureKey, this);
            UpdateExtensionsList(_settingsProvider.GetSettingValue(SettingsFeatures.DefaultSettingsFeatures.AutoPublishingFeatureKey));
        }

        protected override TimeSpan MinOpenPeriod
        {
            get { return TimeSpan.FromSeconds(0); }
        }

        protected override TimeSpan MaxClosedPeriod
        {
            get { return TimeSpan.FromSeconds(1); }
        }

        private TimeSpan MinLastPublishPeriod
        {
            get { return TimeSpan.FromSeconds(5); }
        }

        /// <summary>
        /// Returns true only for files that have a non-zero handle and are not read-only.
        /// </summary>
        protected override bool ProcessOpen(ProjectFile item)
        {
            return item.Handle != 0 && !item.IsReadOnly;
        }

        protected override bool ProcessClose(ProjectFile projectFile)
        {
            if (projectFile == null || !CanPublish(projectFile))
            {
                return false;
            }

            _publishCommand.Invoke(new[] { projectFile.FullPath }, null);
            // The time is recorded after the command runs, so IsReady holds back every file for
            // the next five seconds.
            _lastPublishTime = DateTime.UtcNow;
            return true;
        }

        /// <summary>
        /// Adds a throttle shared by all files on top of the base readiness check. For example, a
        /// publish at second 10 keeps every file unready until after second 15.
        /// </summary>
        protected override bool IsReady(ProjectFile projectFile)
        {
            return base.IsReady(projectFile)
                &&
                DateTime.UtcNow - _lastPublishTime > MinLastPublishPeriod;
        }

        private bool CanPublish(ProjectFile projectFile)
        {
            var paths = _storage.GetPathInfo(projectFile.FullPath);
            if (paths == null)
            {
                return false;
            }

            var pathinfos = new[] { paths };
            // Path.GetExtension returns null only for a null path and an empty string for a name
            // without an extension, so an extensionless file still reaches the list check and
            // matches only an empty list.
            var subExtension = Path.GetExtension(paths.Path);
            if (subExtension == null)
            {
                return false;
            }

            if (!_publishCommand.IsVisible(pathinfos) || !_publishCommand.IsEnabled(pathinfos))
            {
                return false;
            }

            if (projectFile.State != ProjectFileState.NotCheckedOut)
            {
                return false;
            }

            // The object type that decides whether to publish is taken from the mounted ancestor,
            // not from the file itself.
            var mountedObject = GetMountedParent(projectFile.StorageItem);
            if (mountedObject?.Type == null)
            {
                return false;
            }

            if (!_extensionsToPublish.ContainsKey(mountedObject.Type.Name))
            {
                return false;
            }

            var lstExtensionsToPublish = _extensionsToPublish[mountedObject.Type.Name];
            // For example, the setting "Project:dwg, PDF" stores [".dwg", ".pdf"]; a file named
            // "Plan.DWG" gives ".dwg" after lowering and is published.
            if (lstExtensionsToPublish.Count == 0 || lstExtensionsToPublish.Contains(subExtension.ToLowerInvariant()))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Walks up from the file's parent to the first ancestor whose type is mountable. It
        /// returns null at the root, or as soon as an ancestor on the way, the direct parent
        /// included, has more than one child.
        /// </summary>
        private IObject GetMountedParent(IObject storageItem)
        {
            var parent = storageItem.Parent;
            while (true)
            {
                if (parent == null)
                {
                    return null;
                }

                if (parent.Children.Count() > 1)
                {
                    return null;
                }

                if (parent.Type != null && parent.Type.IsMountable)
                {
                    return parent;
                }

                parent = parent.Parent;
            }
        }

        public void Notify(string key, string value)
        {
            // Other keys and null values are ignored, so a null notification keeps the previous
            // list instead of clearing it.
            if (key != SettingsFeatures.DefaultSettingsFeatures.AutoPublishingFeatureKey || value == null)
            {
                return;
            }

            UpdateExtensionsList(value);
        }

        public override void Dispose()
        {
            base.Dispose();
            // Unsubscribing stops setting changes from reaching this controller after the queue is
            // disposed.
            _settingsProvider.Unsubscribe(SettingsFeatures.DefaultSettingsFeatures.AutoPublishingFeatureKey, this);
        }

        private void UpdateExtensionsList(string value)
        {
            // The map is cleared first, so types removed from the setting stop being published. If
            // parsing throws partway through, the entries parsed before the bad one remain.
            _extensionsToPublish.Clear();
            if (value == null)
            {
                return;
            }

            // Entries are separated by ';', and each one is "TypeName" or "TypeName:ext1,ext2".
            // For example, "Project:dwg, PDF;Folder" gives Project with [".dwg", ".pdf"] and
            // Folder with an empty list.
            var types = value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var type in types)
            {
                var objectType = type.Split(new[] { ':' });
                // An entry with more than one ':' makes the whole update throw a PilotException.
                if (objectType.Length < 0 || objectType.Length > 2)
                {
                    throw new PilotException("Incorrect auto publish settings format.");
                }

                var typeName = objectType[0].Trim();
                if (objectType.Length == 1)
                {
                    // A type with no ':' part maps to an empty list, which CanPublish treats as
                    // accepting any extension.
                    _extensionsToPublish[typeName] = new List<string>();
                    continue;
                }

                // An entry such as "Type:" with nothing after the colon also ends up with an empty
                // list, because empty pieces are dropped.
                var lstExtensions = objectType[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                                                 .Select(x => "." + x.Trim().ToLowerInvariant())
                                                 .ToList();
                _extensionsToPublish[typeName] = lstExtensions;
            }
        }
    }
}
