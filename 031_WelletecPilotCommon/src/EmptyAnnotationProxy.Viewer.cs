using System;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// The viewer's half of the null object: no rights, no card, no states, nothing to save.
    /// </summary>
    public partial class EmptyAnnotationProxy
    {
        public bool CanUserEdit(string attributeName, Guid annotationObjId) { return false; }

        public bool CanUserEdit(int posId) { return false; }

        public object GetObjectCard(Guid annotationId, int remarkTypeId, bool isInEditMode, bool showCreatedModifiedBy) { return null; }

        /// <summary>
        /// Without a card there is nothing to reject.
        /// </summary>
        public bool ValidateAttributesBeforeSubmit(object iObjectCard) { return true; }

        public DateTime? CurrentBuilderVersion() { return null; }

        public bool ShowSaveConfirmationDialog() { return false; }

        public object GetAnnotationSearchStates() { return null; }

        public object GetStatesInfo(Guid annotationId) { return null; }

        public long GetMetadataVersion() { return 0; }
    }
}
