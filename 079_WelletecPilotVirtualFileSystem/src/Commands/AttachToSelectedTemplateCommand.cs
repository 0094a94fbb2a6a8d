/*
 * One menu entry per template folder. Its id is the folder's id, and its name adds that id to a
 * fixed prefix. Running it asks storage to choose a template from that folder and attach the
 * paths. Visibility and enablement are inherited from AttachToCommand.
 */
using System.Collections.Generic;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    internal class AttachToSelectedTemplateCommand : AttachToCommand
    {
        public const string COMMAND_PREFIX = "selectTemplateToAttachCommand_";
        
        private readonly ProjectionsRepository.TemplateFolder _folder;

        public AttachToSelectedTemplateCommand(ProjectionsRepository.TemplateFolder folder,
                                               IPilotStorage storage,
                                               ProjectionsRepository.IContextWrapper context)
            : base(storage, context)
        {
            _folder = folder;
            // CommandId is get-only and assigned once here, after the base constructor has run.
            CommandId = folder.Id;
        }

        public override System.Guid CommandId { get; }

        public override string CommandName
        {
            // Guid.ToString gives the hyphenated 36-character form, so two entries share a name
            // only when their folders share an id.
            get { return COMMAND_PREFIX + CommandId.ToString(); }
        }

        public override string GetCaption(IEnumerable<PathInfo> paths)
        {
            return ProjectionsRepository.Properties.Resources.MoreTemplatesToSelectCommand;
        }

        public override byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            _storage.SelectTemplateAndAttach(_folder, paths);
            return null;
        }
    }
}
