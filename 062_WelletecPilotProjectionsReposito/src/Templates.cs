/*
 * Describes templates as immutable records of id, name, value, folder path and folder id, and
 * arranges them into a folder tree. FilterByType looks up each template's type through the
 * repository and keeps those the predicate accepts. BuildTree sorts templates by name, walks each
 * one down its Path, creates missing folders on the way, and adds the template to the last folder.
 * Subfolders are kept sorted by name, and within a folder templates stay in the order produced by
 * the name sort.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class Template
    {
        public Guid Id { get; }
        public string Name { get; }
        public TemplateValue Value { get; }
        public IReadOnlyCollection<string> Path { get; }
        public Guid FolderId { get; }

        public Template(Guid id, string name, TemplateValue value, IReadOnlyCollection<string> path, Guid folderId)
        {
            Id = id;
            Name = name;
            Value = value;
            Path = path;
            FolderId = folderId;
        }
    }

    public static class TemplateFilterExtensions
    {
        public static IEnumerable<Template> FilterByType(this IEnumerable<Template> templates, IProjectionsRepository repository, Predicate<INType> predicate)
        {
            return templates.Where(x =>
            {
                // Filtering is lazy: GetType runs once per template on each enumeration of the
                // result, not when FilterByType is called.
                var type = repository.GetType(x.Value.TypeId);
                return predicate(type);
            });
        }

        /// <summary>
        /// Fixed id given to the nameless root folder on every BuildTree call.
        /// </summary>
        static readonly Guid RootTemplateFolderId = new Guid("{2FBCA957-2F15-4C68-A4E4-BF773D361BF2}");

        public static TemplateFolder BuildTree(this IEnumerable<Template> templates)
        {
            var root = new TemplateFolder(null, RootTemplateFolderId);
            var sortedTemplates = SortTemplatesByName(templates);
            foreach (var template in sortedTemplates)
            {
                var current = root;
                // A template with an empty Path is added directly to the root.
                foreach (var folder in template.Path)
                {
                    if (!current.Subfolders.TryGetValue(folder, out var sub))
                    {
                        // A new folder takes the FolderId of the first template, in name order,
                        // whose path passes through it, including intermediate folders. For
                        // example, if "A" has path [X, Y] and id F1, and "B" has path [X] and id
                        // F2, then both X and Y get F1.
                        sub = new TemplateFolder(folder, template.FolderId);
                        current.Subfolders[folder] = sub;
                    }

                    current = sub;
                }

                current.Templates.Add(template);
            }

            return root;
        }

        private static IEnumerable<Template> SortTemplatesByName(IEnumerable<Template> templates)
        {
            // ToList materializes the sorted sequence, so the comparer runs once before the tree
            // is built.
            return templates.OrderBy(x => x.Name, new LexicographicStringComparer()).ToList();
        }
    }

    public class TemplateFolder
    {
        public string Name { get; }
        /// <summary>
        /// Uses the default string comparer, so subfolders are ordered by that comparer rather than
        /// by LexicographicStringComparer.
        /// </summary>
        public SortedDictionary<string, TemplateFolder> Subfolders { get; }
        public List<Template> Templates { get; }
        public Guid Id { get; }

        public TemplateFolder(string name, Guid id)
        {
            Name = name;
            Subfolders = new SortedDictionary<string, TemplateFolder>();
            Templates = new List<Template>();
            Id = id;
        }

        public bool IsEmpty()
        {
            // Checks only direct contents: a folder whose subfolders are all empty still reports
            // false.
            return !Subfolders.Any() && !Templates.Any();
        }
    }
}
