/*
 * Parent entry of the workflow attach submenu. It changes only id, name and caption, so it keeps
 * AttachToCommand's feature and path-state visibility, and its Invoke does nothing and returns
 * null.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    internal class AttachToWorkflowSubMenuCommand : AttachToCommand
    {
        public AttachToWorkflowSubMenuCommand(IPilotStorage storage, IContextWrapper context) : base(storage, context) { }

        public override Guid CommandId
        {
            get { return CommandIds.AttachToWorkflowSubMenu; }
        }

        public override string CommandName
        {
            get { return CommandNames.AttachToWorkflowSubMenu; }
        }

        public override string GetCaption(IEnumerable<PathInfo> paths)
        {
            return ProjectionsRepository.Properties.Resources.AttachToWorkflowSubMenuStorageCommand;
        }
    }
}
