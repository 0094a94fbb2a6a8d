/*
 * Carries the attributes of one change event: its kind and the element's title, type id and id. It
 * may also carry one extra payload chosen by the constructor used: access change or secret status.
 * The payload not set by that constructor stays null. The task status and attribute payloads are
 * settable after construction.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public class ChangeAttributes
    {
        public ChangeAttributes(EventKind type, string elementTitle, int elementTypeId,  Guid elementId)
        {
            Type = type;
            ElementTitle = elementTitle;
            ElementTypeId = elementTypeId;
            ElementId = elementId;
        }

        /// <summary>
        /// Also fills the access payload with the org unit, level and inheritability.
        /// SecretStatusChangingAdditional stays null.
        /// </summary>
        public ChangeAttributes(EventKind type, string elementTitle, int elementTypeId,  Guid elementId, int orgUnitId, AccessLevel accessLevel, bool isInheritable)
            : this(type, elementTitle, elementTypeId, elementId)
        {
            DAccessChangingActionAdditional = new DAccessChangingActionAdditional
            {
                OrgUnitId = orgUnitId,
                AccessLevel = accessLevel,
                IsInheritable = isInheritable
            };
        }

        /// <summary>
        /// Also fills the secret payload. DAccessChangingActionAdditional stays null.
        /// </summary>
        public ChangeAttributes(EventKind type, string elementTitle, int elementTypeId, Guid elementId, bool newIsSecret) : this(type, elementTitle, elementTypeId, elementId)
        {
            SecretStatusChangingAdditional = new DSecretStatusChangingAdditional
            {
                NewIsSecret = newIsSecret
            };
        }

        public EventKind Type { get; }
        public string ElementTitle { get; }
        public Guid ElementId { get; }
        public int ElementTypeId { get; }
        public State TaskStatus { get; set; }

        public DAccessChangingActionAdditional DAccessChangingActionAdditional { get; }

        /// <summary>
        /// Builds a new object on every read from the current TaskStatus, stored as its integer
        /// value. Setting TaskStatus later is reflected on the next read.
        /// </summary>
        public DTaskStatusChangingAdditional TaskStatusChangingAdditional => new DTaskStatusChangingAdditional
        {
            TaskStatus = (int)TaskStatus
        };

        public DAttributeChangingAdditional AttributeChangingAdditional { get; set; }

        public DSecretStatusChangingAdditional SecretStatusChangingAdditional { get; }
    }
}
