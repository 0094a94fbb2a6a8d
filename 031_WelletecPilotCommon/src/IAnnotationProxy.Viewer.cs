using System;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// The rest of the annotation proxy, as the viewer's annotation classes call it (074's
    /// AnnotationAccess, the inline card, the annotation commands, the remarks search, the
    /// facsimiles) and as the client's proxies implement it: rights on an attribute or a position,
    /// the card of an annotation object and its check before saving, the states and metadata.
    /// </summary>
    public partial interface IAnnotationProxy
    {
        /// <summary>
        /// Whether the user may edit the named attribute of the annotation object.
        /// </summary>
        bool CanUserEdit(string attributeName, Guid annotationObjId);
        /// <summary>
        /// Whether the user holding the given position may edit (a facsimile placed for it).
        /// </summary>
        bool CanUserEdit(int posId);
        /// <summary>
        /// The object card of the annotation object (an IObjectCard of the client), null when the
        /// proxy has none.
        /// </summary>
        object GetObjectCard(Guid annotationId, int remarkTypeId, bool isInEditMode, bool showCreatedModifiedBy);
        bool ValidateAttributesBeforeSubmit(object iObjectCard);
        /// <summary>
        /// The version the annotations are built for; null for the current one.
        /// </summary>
        DateTime? CurrentBuilderVersion();
        /// <summary>
        /// Asks whether unsaved changes of an annotation are to be saved.
        /// </summary>
        bool ShowSaveConfirmationDialog();
        object GetAnnotationSearchStates();
        object GetStatesInfo(Guid annotationId);
        long GetMetadataVersion();
    }
}
