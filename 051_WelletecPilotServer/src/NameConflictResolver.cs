/*
 * Finds a conflict title for an object whose title matches a sibling's title, ignoring case.
 * GetObjectUniqueConflictNameAsync loads the parent's other children through the object loader
 * with the pending changes. It then picks the later-created of the two clashing objects and
 * returns a clone of it carrying a title built by GetUniqueConflictName. If nothing clashes, the
 * object itself is returned unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using IObjectLoader = Welletec.Pilot.DataModifier.IObjectLoader;

namespace Welletec.Pilot.Server
{
    internal class NameConflictResolver
    {
        private readonly IObjectLoader _objectLoader;

        public NameConflictResolver(IObjectLoader objectLoader)
        {
            _objectLoader = objectLoader;
        }

        public async Task<DObject> GetObjectUniqueConflictNameAsync(DObject newObject, IDictionary<Guid, INChange> changes)
        {
            // Objects in the recycle bin, deleted objects and the root object are never renamed.
            if (newObject.IsInRecycleBin() || 
                IsRootObject(newObject) ||
                newObject.IsDeleted())
            {
                return newObject;
            }

            var parentChildren = await LoadParentChildrenAsync(newObject, changes);
            // This is a deferred query over the loaded siblings that runs only when a conflict
            // name is built, and it never includes newObject itself.
            var subFoldersTitles = from st in parentChildren
                                   where st.Attributes.ContainsKey("$Title")
                                   select st.Attributes["$Title"].StrValue;
            // Siblings without a title (items other than project folders and files) are passed
            // over, as in the titles list above.
            foreach (var projectObject in parentChildren.Where(x => x.Attributes.ContainsKey("$Title")))
            {
                var newTitle = newObject.Attributes["$Title"].StrValue;
                var initialTitle = projectObject.Attributes["$Title"].StrValue;
                var isNameEqual = initialTitle.Equals(newTitle, StringComparison.InvariantCultureIgnoreCase);
                if (isNameEqual)
                {
                    // The same creator and creation times under 5 seconds apart count as the same
                    // item arriving twice, so nothing is renamed; for example, creation times 3
                    // seconds apart are skipped.
                    if (newObject.CreatorId == projectObject.CreatorId &&
                        Math.Abs((newObject.Created - projectObject.Created).TotalSeconds) < 5)
                    {
                        continue;
                    }
                    // The sibling is cloned only when it was created strictly later, so on equal
                    // times the incoming object is renamed. Only the first clashing sibling is
                    // handled.
                    var conflictedObject = projectObject.Created.CompareTo(newObject.Created) == 1?
                                           projectObject.Clone(): 
                                           newObject.Clone();
                    newTitle = conflictedObject.Attributes["$Title"].StrValue;
                    var uniqueConflictName = GetUniqueConflictName(newTitle, subFoldersTitles);
                    conflictedObject.Attributes["$Title"].StrValue = uniqueConflictName;
                    return conflictedObject;
                }
            }
            return newObject;
        }
        
        private bool IsRootObject(DObject obj)
        {
            return obj.Id == DObject.RootId;
        }

        private string GetUniqueConflictName(string name, IEnumerable<string> nameList)
        {
            // The text from the last dot onward is kept as the extension, so "archive.tar.gz"
            // becomes "archive.tar [Conflicted].gz", and a title without a dot just gets the
            // suffix.
            var curDotIndex = name.LastIndexOf(".", StringComparison.Ordinal);
            var nameWithoutExtension = name;
            var extension = string.Empty;
            var conflictedText = string.Empty;

            if (curDotIndex != -1)
            {
                nameWithoutExtension = name.Remove(curDotIndex);
                extension = name.Substring(curDotIndex);
            }

            var lowerCollection = new HashSet<string>(nameList.Select(x => x.ToLowerInvariant()));
            // For example, take "report.docx" with siblings "report.docx" and "report
            // [Conflicted].docx". The first try, "report [Conflicted].docx", is taken, so
            // conflictedText becomes " 2" and the next try, "report [Conflicted 2].docx", is
            // returned.
            for (var conflictNumber = 2; conflictNumber < int.MaxValue; conflictNumber++)
            {
                var newTitle = string.Format("{0} [Conflicted{1}]{2}", nameWithoutExtension, conflictedText, extension);
                if (!lowerCollection.Contains(newTitle.ToLowerInvariant()))
                {
                    return newTitle;
                }
                conflictedText = string.Format(" {0}", conflictNumber);
            }
            return name;
        }

        private async Task<List<INObject>> LoadParentChildrenAsync(DObject newObject, IDictionary<Guid, INChange> changes)
        {
            var result = new List<INObject>();
            var parent = await _objectLoader.GetActualObjectAsync(newObject.ParentId, changes);
            var children = parent.Children.Select(x => x.ObjectId);
            foreach (var childId in children)
            {
                if (childId != newObject.Id)
                    result.Add(await _objectLoader.GetActualObjectAsync(childId, changes));
            }
            return result;
        }
    }
}
