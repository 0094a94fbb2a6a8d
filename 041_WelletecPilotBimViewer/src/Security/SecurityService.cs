/*
 * Works out what the current person may do with repository objects. CalcAccess reads the person's
 * stored access level and then narrows it for deleted and excluded objects, and HasAccess is built
 * on that result. CanChangeAttribute and IsTransitionAvailable treat an empty position source as
 * unrestricted. Otherwise they parse it with AttributePermissionInfo and grant access only if at
 * least one resolved org unit id is also in the person's AllOrgUnits. The class is exported
 * through MEF as ISecurityService, and the repository is injected.
 */
using System;
using AccessLevel = Welletec.Pilot.DataClasses.AccessLevel;
using ObjectState = Welletec.Pilot.DataClasses.ObjectState;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Security
{
    [Export(typeof(ISecurityService))]
    internal class SecurityService : ISecurityService
    {
        private readonly IObjectsRepository _repository;

        [ImportingConstructor]
        public SecurityService(IObjectsRepository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// Returns None if there is no current person, or if the object or its state info is null.
        /// </summary>
        public AccessLevel CalcAccess(IDataObject dataObject)
        {
            var person = _repository.GetCurrentPerson();
            
            if (person == null)
                return AccessLevel.None;

            if (dataObject?.ObjectStateInfo == null)
                return AccessLevel.None;

            var accessLevel = _repository.GetCurrentAccess(dataObject.Id, person.Id);

            // A deleted object keeps its other rights but loses both lock flags.
            if (dataObject.ObjectStateInfo.State == ObjectState.Deleted)
                accessLevel &= ~(AccessLevel.LockChangeHierarchy | AccessLevel.LockSelfChange);
            
            // An excluded object keeps only the ReadExcluded and EditExcluded bits. Example: Read
            // | Edit | ReadExcluded becomes just ReadExcluded, and with neither bit the result is
            // None.
            if (dataObject.ObjectStateInfo.State == ObjectState.Excluded)
            {
                var excludedResult = AccessLevel.None;
                if (accessLevel.HasFlag(AccessLevel.ReadExcluded))
                    excludedResult = AccessLevel.ReadExcluded;
                
                if (accessLevel.HasFlag(AccessLevel.EditExcluded))
                    excludedResult |= AccessLevel.EditExcluded;

                return excludedResult;
            }

            return accessLevel;
        }

        public bool HasAccess(IDataObject dataObject, AccessLevel level)
        {
            var access = CalcAccess(dataObject);
            // With a combined level, HasFlag is true only if every requested bit is present.
            return access.HasFlag(level);
        }

        /// <summary>
        /// An attribute not found on the object's type, or one with no position source, is always
        /// editable. Otherwise the ids are resolved from this object's own attribute values.
        /// </summary>
        public bool CanChangeAttribute(string attributeName, IDataObject dataObject)
        {
            var attribute = dataObject.Type.Attributes
                .FirstOrDefault(a => a.Name == attributeName);
            
            if (attribute == null)
                return true;
            
            if (attribute.EditableForPositionsSource.NullOrEmpty())
                return true;

            var attributePermissionInfo = new AttributePermissionInfo(attribute.EditableForPositionsSource);
            var person = _repository.GetCurrentPerson();
            var objInfo = attributePermissionInfo.ExtractAllOrgUnits(dataObject.Attributes);
            var personUnits = person.AllOrgUnits;
            return objInfo.Intersect(personUnits).Any();
        }

        /// <summary>
        /// Same rule as CanChangeAttribute, but the attribute ids are resolved from the dictionary
        /// passed in, not from a stored object.
        /// </summary>
        public bool IsTransitionAvailable(ITransition transition, IDictionary<string, object> attributes)
        {
            if (transition.AvailableForPositionsSource.NullOrEmpty())
                return true;
            var permissions = new AttributePermissionInfo(transition.AvailableForPositionsSource);
            var person = _repository.GetCurrentPerson();
            return permissions.ExtractAllOrgUnits(attributes).Intersect(person.AllOrgUnits).Any();
        }
    }
}
