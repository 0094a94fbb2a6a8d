/*
 * Provides a menu entry that is visible for paths but always disabled, grouping task-template
 * commands under a caption. With no caption given, the Templates resource text is used. Each
 * instance gets a fresh random id, and its name appends that id so separate instances get distinct
 * names. Both Invoke overloads throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;

namespace Welletec.Pilot.Client.PilotStorage.Commands.Commands
{
    public class TaskTemplateFolderCommand : IPilotStorageCommand
    {
        private readonly string _caption;

        public TaskTemplateFolderCommand(string caption = null)
        {
            _caption = caption;
            // A new id per construction, so the id and name differ between instances and between
            // runs.
            CommandId = Guid.NewGuid();
        }

        public Guid CommandId { get; }

        public string CommandName => "TaskTemplateFolderCommand" + CommandId.ToString("N");
        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            // A null caption falls back to the resource text, but an empty string is kept as
            // given.
            return _caption ?? Client.Properties.Resources.Templates;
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
