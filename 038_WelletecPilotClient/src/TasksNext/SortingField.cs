/*
 * Describes one field tasks can be sorted by: a title, a name, a Lucene name, an attribute flag,
 * and a list of related task types that starts empty.
 */
using Welletec.Pilot.Client.TasksNext.Search;
using Welletec.Pilot.DataClasses;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.TasksNext
{
    internal class SortingField
    {
        public string Title { get; set; }

        public string Name { get; set; }

        public string LuceneName { get; set; }

        public bool IsAttribute { get; set; }

        public List<string> RelatedTaskTypes { get; set; } = new List<string>();
    }
}
