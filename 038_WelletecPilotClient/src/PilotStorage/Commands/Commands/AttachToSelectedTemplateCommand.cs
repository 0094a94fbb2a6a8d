/*
 * Attaches the selected files using a template chosen from one specific template folder. The
 * folder's Id becomes the command id, so each folder gets its own command, named
 * selectTemplateToAttachCommand_ followed by that Id. The caption is shared by every folder, and
 * the remaining behavior comes from AttachToCommand.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;

namespace Welletec.Pilot.Client.PilotStorage.Commands.Commands
{
    class AttachToSelectedTemplateCommand : AttachToCommand
    {
        private readonly TemplateFolder _folder;

        public AttachToSelectedTemplateCommand(TemplateFolder folder, IPilotStorage storage, IContextWrapper context)
            : base(storage, context)
        {
            _folder = folder;
            CommandId = folder.Id;
        }

        public override Guid CommandId { get; }
        public override string CommandName => "selectTemplateToAttachCommand_" + CommandId;
        public override string GetCaption(IEnumerable<PathInfo> paths) => Resources.MoreTemplatesToSelectCommand;

        public override byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            _storage.SelectTemplateAndAttach(_folder, paths);
            return null;
        }
    }
}
