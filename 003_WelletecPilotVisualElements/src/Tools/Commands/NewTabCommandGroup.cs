/*
 * Holds a titled group of DelegateCommands identified by a fixed Guid; the command list starts
 * empty and callers fill it through the Commands getter.
 */
using Microsoft.Practices.Prism.Commands;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.VisualElements.Tools.Commands
{
    public class NewTabCommandGroup : PropertyChangedBase
    {
        public NewTabCommandGroup(Guid groupId, string title)
        {
            GroupId = groupId;
            Title = title;
            Commands = new List<DelegateCommand>();
        }

        public Guid GroupId { get; }

        public string Title { get; set; }

        public IList<DelegateCommand> Commands { get; }
    }
}
