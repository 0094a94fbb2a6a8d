/*
 * Turns raw attribute values into display text chosen by the attribute's type. A user-state value
 * (a Guid) becomes that state's title. An element-book value (an array of object id strings)
 * becomes the titles of the linked objects, joined with "; ". An org-unit value (an int array)
 * becomes people or unit names, joined with ", ". The synchronous and asynchronous entry points
 * share this dispatch; only the element-book branch differs, loading objects through an async
 * loader instead of the repository. A null repository or null value, and any other attribute type,
 * returns the value unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration.ElementBook;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.ObjectCard.ElementBook;

namespace Welletec.Pilot.ClientCore
{
    public class AttributeValueConverter
    {
        /// <summary>
        /// Depth is passed only to the element-book branch, where it goes on to title formatting.
        /// </summary>
        public static object GetReadableAttributeValue(INAttribute attribute, object attributeValue, IProjectionsRepository repository, int depth = 0)
        {
            if (repository == null || attributeValue == null)
                return attributeValue;
            if (attribute.Type == MAttrType.UserState)
                return AttributeValueConverter.GetUserStateTitle(attributeValue, repository);
            if (attribute.Type == MAttrType.ElementBook)
                return AttributeValueConverter.GetElementBookTitle(attributeValue, attribute, repository, depth);
            return attribute.Type == MAttrType.OrgUnit ? AttributeValueConverter.GetUserDisplayName(attributeValue, repository) : attributeValue;
        }

        /// <summary>
        /// Only the element-book branch actually awaits; the other branches wrap a result computed
        /// synchronously, so they behave as GetReadableAttributeValue does.
        /// </summary>
        public static async System.Threading.Tasks.Task<object> GetReadableAttributeValueAsync(INAttribute attribute, object attributeValue, IProjectionsRepository repository, IAsyncObjectLoader loader, int depth = 0, IObjectsListener objectsListener = null)
        {
            System.Threading.Tasks.Task<object> task;
            if (repository == null || attributeValue == null)
                task = Task.FromResult(attributeValue);
            else if (attribute.Type == MAttrType.UserState)
                task = Task.FromResult((object)AttributeValueConverter.GetUserStateTitle(attributeValue, repository));
            else if (attribute.Type == MAttrType.ElementBook)
            {
                string elementBookTitle = await AttributeValueConverter.GetElementBookTitleAsync(attributeValue, attribute, repository, loader, depth, objectsListener);
                task = Task.FromResult((object)elementBookTitle);
            }
            else
                task = attribute.Type != MAttrType.OrgUnit ? Task.FromResult(attributeValue) : Task.FromResult((object)AttributeValueConverter.GetUserDisplayName(attributeValue, repository));
            return await task;
        }

        /// <summary>
        /// Returns null when the value is not an int array, and an empty string for an empty array.
        /// </summary>
        private static string GetUserDisplayName(object attributeValue, IProjectionsRepository repository)
        {
            if (!(attributeValue is int[] numArray))
                return null;
            List<string> toPrint = new List<string>();
            foreach (int attr in numArray)
            {
                INOrganisationUnit organisationUnit = repository.GetOrganisationUnit(attr);
                // A position held by a person shows that person's name, so ids {5, 7}, where 5 is
                // a staffed position, print as "person name, unit 7 title".
                if (organisationUnit.Kind == OrgUnitKind.Position)
                {
                    // A vacant position, or a person with an empty display name, falls through to
                    // the unit title below.
                    string name = repository.GetPersonOnOrganisationUnit(attr)?.DisplayName;
                    if (!string.IsNullOrEmpty(name))
                    {
                        toPrint.Add(name);
                        continue;
                    }
                }
                toPrint.Add(organisationUnit.Title);
            }
            return string.Join(", ", toPrint);
        }

        private static string GetUserStateTitle(object attributeValue, IProjectionsRepository repository)
        {
            // Returns null for a non-Guid value, and also when the repository has no state with
            // that id.
            if (!(attributeValue is Guid id))
                return null;
            return repository.GetUserState(id)?.Title;
        }

        private static string GetElementBookTitle(object attributeValue, INAttribute attribute, IProjectionsRepository repository, int depth)
        {
            // Each entry must be a Guid string, because Guid.Parse throws on any other text.
            if (!(attributeValue is string[] source))
                return null;
            ElementBookConfiguration config = attribute.ParsedConfiguration().ElementBookConfiguration;
            if (config == null)
                return null;
            ElementBookDescription description = config.Description;
            if (description == null)
                return null;
            List<string> items = new List<string>();
            foreach (string id in source)
            {
                IObject @obj = repository.GetObject(Guid.Parse(id));
                // Objects that fail this check are dropped without a placeholder, so the result
                // can list fewer titles than there are ids.
                if (ElementBookUtils.CanCreateElementBookLinks(@obj, description, repository))
                {
                    string title = ElementBookUtils.GetEffectiveAttributeTitle(repository, @obj, description.StringFormat, depth);
                    items.Add(title);
                }
            }
            return string.Join("; ", items);
        }

        private static async Task<string> GetElementBookTitleAsync(object attributeValue, INAttribute attribute, IProjectionsRepository repository, IAsyncObjectLoader loader, int depth, IObjectsListener objectsListener = null)
        {
            if (!(attributeValue is string[] source))
                return null;
            ElementBookConfiguration book = attribute.ParsedConfiguration().ElementBookConfiguration;
            if (book == null)
                return null;
            ElementBookDescription config = book.Description;
            if (config == null)
                return null;
            List<string> items = new List<string>();
            foreach (string id in source)
            {
                // Ids are loaded one at a time, each awaited before the next, so the titles keep
                // the stored order.
                IObject ibookObj = await loader.LoadAsync(Guid.Parse(id));
                if (ElementBookUtils.CanCreateElementBookLinks(ibookObj, config, repository))
                {
                    // The listener is passed through so the title lookup can take part in object
                    // notifications.
                    string title = await ElementBookUtils.GetEffectiveAttributeTitleAsync(repository, loader, ibookObj, config.StringFormat, depth, objectsListener);
                    items.Add(title);
                }
            }
            return string.Join("; ", items);
        }
    }
}
