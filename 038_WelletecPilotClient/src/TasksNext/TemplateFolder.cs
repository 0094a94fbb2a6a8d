/*
 * A node in a template tree: a named folder with an id, its own templates, and child folders keyed
 * by string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.TasksNext
{
    public class TemplateFolder
    {
        public string Name { get; }

        public SortedDictionary<string, TemplateFolder> Subfolders { get; }

        public List<Template> Templates { get; }

        public Guid Id { get; }

        public TemplateFolder(string name, Guid id)
        {
            Name = name;
            // Subfolders are enumerated in key order, whatever order they were added in.
            Subfolders = new SortedDictionary<string, TemplateFolder>();
            Templates = new List<Template>();
            this.Id = id;
        }

        public bool IsEmpty()
        {
            // Only the direct lists are checked, so a folder that holds nothing but empty
            // subfolders is not empty.
            return !Subfolders.Any() && !Templates.Any();
        }
    }
}
