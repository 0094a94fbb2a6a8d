/*
 * Two storage commands for task templates. AttachToTaskFromTemplateCommand has a fixed id, name
 * and the templates caption, but reports itself disabled for any paths. NewTaskFromTemplateCommand
 * wraps one TaskTemplate together with a storage. It is visible and enabled for any selection, and
 * on invoke it passes the template and the paths to the storage's AttachToTaskFromTemplate.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.PilotStorage.Commands.Commands;
using Welletec.Pilot.Client.Tasks.TaskTemplates;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.ClientCore.PilotStorage;

namespace Welletec.Pilot.Client.PilotStorage.Commands
{
    class AttachToTaskFromTemplateCommand : AttachToCommand
    {
        public AttachToTaskFromTemplateCommand(IPilotStorage storage, IContextWrapper context) : base(storage, context)
        {
        }

        public override Guid CommandId => CommandIds.AttachToTaskFromTemplate;
        public override string CommandName => CommandNames.AttachToTaskFromTemplate;

        public override string GetCaption(IEnumerable<PathInfo> paths)
        {
            return LocalizationResources.TaskTemplates;
        }

        public override bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            // Returns false whatever paths are passed.
            return false;
        }
    }

    class NewTaskFromTemplateCommand : IPilotStorageCommand
    {
        private readonly TaskTemplate _template;
        private readonly IPilotStorage _storage;
        /// <summary>
        /// Generated once per instance, so two commands built from the same template still get
        /// distinct ids.
        /// </summary>
        private readonly Guid _id = Guid.NewGuid();

        public NewTaskFromTemplateCommand(TaskTemplate template, IPilotStorage storage)
        {
            _template = template;
            _storage = storage;
        }

        public Guid CommandId => _id;

        /// <summary>
        /// Appending the id as 32 hex digits without hyphens ("N" format) keeps command names
        /// distinct even when two templates share a name.
        /// </summary>
        public string CommandName => _template.Name + _id.ToString("N");

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return _template.Name;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            return true;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            return true;
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            _storage.AttachToTaskFromTemplate(_template, paths);
            // No output bytes are returned; the storage performs the attachment.
            return null;
        }
    }
}
