/*
 * Provides a grouping menu entry that is visible for paths but always disabled, captioned with the
 * Templates resource; unlike TaskTemplateFolderCommand it takes no custom caption. Each instance
 * gets a new random id, appended to its name, so separate instances get distinct names. Both
 * Invoke overloads throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;

namespace Welletec.Pilot.Client.PilotStorage.Commands.Commands
{
    public class WorkflowTemplateFolderCommand : IPilotStorageCommand
    {
        public WorkflowTemplateFolderCommand()
        {
            CommandId = Guid.NewGuid();
        }

        public Guid CommandId { get; }

        /// <summary>
        /// The "N" format writes the id as 32 hex digits without dashes after the fixed prefix; the
        /// name changes with every new instance.
        /// </summary>
        public string CommandName => "WorkflowTemplateFolderCommand" + CommandId.ToString("N");
        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return Client.Properties.Resources.Templates;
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
