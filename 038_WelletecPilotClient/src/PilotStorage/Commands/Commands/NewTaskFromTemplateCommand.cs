/*
 * Turns one task template into a menu command that attaches the selected paths to a new task built
 * from that template, reusing AttachToCommand's visibility rules. Its id is the template's id, and
 * its name joins the template name with that id, so commands for different templates are distinct.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;

namespace Welletec.Pilot.Client.PilotStorage.Commands.Commands
{
    internal class NewTaskFromTemplateCommand : AttachToCommand
    {
        private readonly Template _template;

        public NewTaskFromTemplateCommand(Template template, IPilotStorage storage, IContextWrapper context) 
            : base(storage, context)
        {
            _template = template;
            // CommandId is get-only and read by CommandName, so it must be set here; a template
            // named "Review" gives "Review" followed by its id as 32 hex digits without dashes.
            CommandId = template.Id;
        }
        
        public override Guid CommandId { get; }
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
            // Forwards all selected paths together with the template.
            _storage.AttachToTaskFromTemplate(_template, paths);
            return null;
        }
    }
}
