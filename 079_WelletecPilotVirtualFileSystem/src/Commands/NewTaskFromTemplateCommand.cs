/*
 * Builds menu entries for task and workflow templates. Each template gets a command derived from
 * AttachToCommand that takes its id from the template and passes the template with the selected
 * paths to the storage layer's attach-to-task call. The two folder commands carry a
 * caller-supplied id and are visible but disabled for paths, so they act only as grouping entries;
 * their captions come from resources, or from a supplied caption for task folders, and both Invoke
 * overloads throw.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Properties;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    internal class NewTaskFromTemplateCommand : AttachToCommand
    {
        private readonly Template _template;

        public NewTaskFromTemplateCommand(Template template, IPilotStorage storage, IContextWrapper context) : base(storage, context)
        {
            _template = template;
            // The template id becomes the command id, so each template yields its own entry;
            // CommandId is a get-only override assigned only here.
            CommandId = template.Id;
        }

        public override Guid CommandId { get; }

        /// <summary>
        /// The template name is followed by the id as 32 hex digits without hyphens ("N" format),
        /// so two templates that share a name still get distinct command names.
        /// </summary>
        public override string CommandName => _template.Name + CommandId.ToString("N");

        public override byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public override string GetCaption(IEnumerable<PathInfo> paths)
        {
            return _template.Name;
        }

        public override bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            return true;
        }

        public override byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            // _storage comes from the base class, which receives the storage passed to this
            // constructor.
            _storage.AttachToTaskFromTemplate(_template, paths);
            return null;
        }
    }

    public class TaskTemplateFolderCommand : IPilotStorageCommand
    {
        private readonly string _caption;

        /// <summary>
        /// The caption is optional; when it is null, GetCaption falls back to Resources.Templates.
        /// </summary>
        public TaskTemplateFolderCommand(Guid commandId, string caption = null)
        {
            _caption = caption;
            CommandId = commandId;
        }

        public Guid CommandId { get; }

        /// <summary>
        /// Type name plus the id in "N" format, so folder commands created with different ids have
        /// different names.
        /// </summary>
        public string CommandName => nameof(TaskTemplateFolderCommand) + CommandId.ToString("N");

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return _caption ?? Resources.Templates;
        }

        /// <summary>
        /// Disabled for paths yet visible for them, so the entry appears but cannot be clicked;
        /// Invoke throws if it is reached anyway.
        /// </summary>
        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            return false;
        }

        public bool IsEnabled(IEnumerable<IObject> objects)
        {
            return false;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            return true;
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            return false;
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            throw new NotSupportedException();
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }
    }

    public class WorkflowTemplateFolderCommand : IPilotStorageCommand
    {
        /// <summary>
        /// Same placeholder pattern as TaskTemplateFolderCommand, but with no custom caption, so
        /// the caption is always Resources.Templates.
        /// </summary>
        public WorkflowTemplateFolderCommand(Guid commandId)
        {
            CommandId = commandId;
        }

        public Guid CommandId { get; }

        public string CommandName => nameof(WorkflowTemplateFolderCommand) + CommandId.ToString("N");

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return Resources.Templates;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            return false;
        }

        public bool IsEnabled(IEnumerable<IObject> objects)
        {
            return false;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            return true;
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            return false;
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            throw new NotSupportedException();
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }
    }
}
