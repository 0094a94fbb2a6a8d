/*
 * Supplies the id, name and caption of the attach-to-simple-task submenu entry, while enablement,
 * visibility and invocation are inherited from AttachToCommand. Its id comes from CommandIds, so
 * it is the same for every instance.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;

namespace Welletec.Pilot.Client.PilotStorage.Commands.Commands
{
    class AttachToSimpleTaskSubMenuCommand : AttachToCommand
    {
        public AttachToSimpleTaskSubMenuCommand(IPilotStorage storage, IContextWrapper context) : base(storage, context)
        {
        }

        public override Guid CommandId => CommandIds.AttachToTaskSubMenu;
        public override string CommandName => Client.PilotStorage.Commands.CommandNames.AttachToTaskSubMenu;

        public override string GetCaption(IEnumerable<PathInfo> paths)
        {
            return Resources.AttachToSimpleTaskSubMenuStorageCommand;
        }
    }
}
