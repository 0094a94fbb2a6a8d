/*
 * Supplies the id, name and caption of the attach-to-workflow submenu entry, taking the id and
 * name from CommandIds and CommandNames so they match across instances. Enablement, visibility and
 * invocation are inherited from AttachToCommand.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;

namespace Welletec.Pilot.Client.PilotStorage.Commands.Commands
{
    class AttachToWorkflowSubMenuCommand : AttachToCommand
    {
        public AttachToWorkflowSubMenuCommand(IPilotStorage storage, IContextWrapper context) : base(storage, context)
        {
        }

        public override Guid CommandId => CommandIds.AttachToWorkflowSubMenu;
        public override string CommandName => Client.PilotStorage.Commands.CommandNames.AttachToWorkflowSubMenu;

        public override string GetCaption(IEnumerable<PathInfo> paths)
        {
            return Resources.AttachToWorkflowSubMenuStorageCommand;
        }
    }
}
