/*
 * Computes a value for a task-card attribute from an object attached to a task. The value is read
 * either from the attached object itself or from the nearest matching ancestor, as the attribute's
 * auto-fill configuration selects. Plain attributes copy the attribute value with the same name
 * and type from the chosen object. Element-book attributes instead yield the chosen object's id as
 * a one-element string array. Both paths load the trigger object through the shared loader and
 * climb the hierarchy with FindParentAsync, which loads any ancestor not yet loaded before testing
 * it. The repository is used only for the element-book link check.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Welletec.Pilot.Common;
using Welletec.Pilot.ClientCore;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.DataClasses.Configuration.ElementBook;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.ObjectCard.ElementBook;

namespace Welletec.Pilot.Client.TasksNext.TaskObjectCard
{
    public class AttachmentToTaskAutoFillWorker : IAttachmentToTaskAutoFillWorker
    {
        private readonly IProjectionsRepository _repository;
        private readonly AsyncObjectLoader _loader;

        public AttachmentToTaskAutoFillWorker(IProjectionsRepository repository, AsyncObjectLoader loader)
        {
            _repository = repository;
            _loader = loader;
        }

        /// <summary>
        /// Element-book attributes branch off before the value-source switch, because their result
        /// is an id array rather than a copied attribute value. Returns null when no source object
        /// qualifies, or when the source lacks a matching attribute or a stored value.
        /// </summary>
        [ItemCanBeNull]
        public async Task<object> ComputeAttrValueAsync(INAttribute attrToFill, Guid triggerObjectId)
        {
            var configuration = attrToFill.ParsedConfiguration();
            var triggerObject = await _loader.LoadAsync(triggerObjectId);

            if (attrToFill.Type == MAttrType.ElementBook)
            {
                return await ComputeElementBookValueAsync(configuration.ElementBookConfiguration, configuration.AttachmentToTaskAutoFill, triggerObject);
            }

            IObject value;
            switch (configuration.AttachmentToTaskAutoFill.ValueSource)
            {
                case AutoFillValueSource.Self:
                    value = triggerObject;
                    break;
                case AutoFillValueSource.Parent:
                    value = await FindParentAsync(triggerObject,
                        parent =>
                        {
                            // A null ParentTypeNames list accepts an ancestor of any type;
                            // otherwise the ancestor's type name must be in the list. The stop
                            // condition ends the climb at the root, but the root is still tested
                            // first, so a matching root is returned.
                            if (configuration.AttachmentToTaskAutoFill.ParentTypeNames != null &&
                                !configuration.AttachmentToTaskAutoFill.ParentTypeNames.Contains(parent.Type.Name))
                            {
                                return false;
                            }

                            return true;
                        },
                        parent => parent.Parent == null);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            if (value == null)
            {
                return null;
            }

            // The source object's type must declare an attribute with both the same name and the
            // same type as the one being filled; a same-named attribute of another type gives
            // null.
            var attr = value.Type.Attributes.
                FirstOrDefault(x => x.Name == attrToFill.Name && x.Type == attrToFill.Type);

            if (attr == null)
            {
                return null;
            }

            DValue attachmentValue;
            return value.Attributes.TryGetValue(attr.Name, out attachmentValue) ? attachmentValue.Value : null;
        }

        /// <summary>
        /// Entry point for callers holding only the trigger id: loads the object and defers to the
        /// private overload.
        /// </summary>
        [ItemCanBeNull]
        public async Task<string[]> ComputeElementBookValueAsync(
            ElementBookConfiguration configuration, AttachmentToTaskAutoFill autoFillConfiguration, Guid triggerObjectId)
        {
            var triggerObject = await _loader.LoadAsync(triggerObjectId);
            return await ComputeElementBookValueAsync(configuration, autoFillConfiguration, triggerObject);
        }

        [ItemCanBeNull]
        private async Task<string[]> ComputeElementBookValueAsync(
            ElementBookConfiguration configuration, AttachmentToTaskAutoFill autoFillConfiguration, IObject triggerObject)
        {
            // Returns null unless a description and auto-fill settings exist and the trigger
            // object lies somewhere below the description's Source object.
            if (configuration.Description == null || autoFillConfiguration == null)
            {
                return null;
            }

            // The search starts at the trigger's parent and its stop condition never fires, so it
            // climbs to the root; the trigger itself being the Source object does not count.
            var containsEblink = await FindParentAsync(
                triggerObject, parent => parent.Id == configuration.Description.Source, _ => false) != null;

            if (!containsEblink)
            {
                return null;
            }

            IObject value;
            switch (autoFillConfiguration.ValueSource)
            {
                case AutoFillValueSource.Self:
                    // In Self mode the trigger qualifies only if element-book links can be created
                    // for it under this description.
                    if (!ElementBookUtils.CanCreateElementBookLinks(triggerObject, configuration.Description, _repository))
                    {
                        value = null;
                    }
                    else
                    {
                        value = triggerObject;
                    }

                    break;
                case AutoFillValueSource.Parent:
                    value = await FindParentAsync(triggerObject,
                        parent =>
                        {
                            if (!ElementBookUtils.CanCreateElementBookLinks(parent, configuration.Description, _repository))
                            {
                                return false;
                            }

                            if (autoFillConfiguration.ParentTypeNames != null &&
                                !autoFillConfiguration.ParentTypeNames.Contains(parent.Type.Name))
                            {
                                return false;
                            }

                            return true;
                        },
                        parent => parent.Parent == null || parent.Id == configuration.Description.Source);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Example: a qualifying object with id X gives a single-element array holding
            // X.ToString().
            return value == null ? null : new[] { value.Id.ToString() };
        }

        /// <summary>
        /// Walks up from obj.Parent recursively and returns the first ancestor satisfying
        /// condition. It returns null if obj has no parent, or if an ancestor meets stopCondition
        /// without meeting condition. Condition is checked before stopCondition.
        /// </summary>
        [ItemCanBeNull]
        private async Task<IObject> FindParentAsync(IObject obj, Predicate<IObject> condition, Predicate<IObject> stopCondition)
        {
            var parent = obj.Parent;
            if (parent == null)
            {
                return null;
            }

            // Ancestors reached through Parent may be unloaded. The loaded copy replaces them, so
            // the conditions see its type and attributes and the next step reads its parent.
            if (parent.DataState != DataState.Loaded)
            {
                parent = await _loader.LoadAsync(obj.Parent.Id);
            }

            if (condition(parent))
            {
                return parent;
            }

            if (stopCondition(parent))
            {
                return null;
            }

            return await FindParentAsync(parent, condition, stopCondition);
        }
    }
}
