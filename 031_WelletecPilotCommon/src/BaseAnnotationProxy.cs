using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.Common.Annotations.Filters;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// The client's annotation proxy as the document previews take it: standing alone it is the
    /// proxy of a preview without remarks (no user, no rights, no card, no remark types); the
    /// client's AnnotationProxy overrides its members with the repository's answers.
    /// </summary>
    public class BaseAnnotationProxy : IAnnotationProxy
    {
        /// <summary>
        /// The mark a user's annotations are shown with: the initials of the display name's words,
        /// upper-cased ("Ivanov Ivan" gives "II"); empty for an empty name.
        /// </summary>
        public static string CalcUserMark(string displayName)
        {
            if (string.IsNullOrWhiteSpace(displayName))
            {
                return string.Empty;
            }
            var words = displayName.Split(new[] { ' ', '\t', '.' }, StringSplitOptions.RemoveEmptyEntries);
            return new string(words.Select(x => char.ToUpperInvariant(x[0])).ToArray());
        }

        public virtual string GetUserName() { return string.Empty; }

        public virtual string GetUserMark() { return string.Empty; }

        public virtual Guid GetUserId() { return Guid.Empty; }

        public virtual int GetCurrentUserId() { return 0; }

        public virtual INPerson GetCurrentPerson() { return null; }

        public virtual Guid GetObjectId() { return Guid.Empty; }

        /// <summary>
        /// An annotation of the older kind may be edited by the users among its authors.
        /// </summary>
        public virtual bool CanUserEdit(Collection<string> authors)
        {
            return authors != null && authors.Contains(GetUserName());
        }

        public virtual bool CanUserEdit(Guid id) { return false; }

        public virtual bool CanUserEdit(int posId) { return false; }

        public virtual bool CanUserEdit(string attributeName, Guid annotationObjId) { return false; }

        public virtual void Subscribe(Guid annotationId, object listener) { }

        public virtual void Unsubscribe(Guid annotationId, object listener) { }

        public virtual void GetCorrespondenceAnnotationHistoryIds(Guid annotationId) { }

        public void SetReadedCorrespondenceHistoryForAnnotation(Guid annotationId, IEnumerable<Guid> messageIds)
        {
            SetReadCorrespondenceHistoryForAnnotation(annotationId, messageIds);
        }

        public virtual void SetReadCorrespondenceHistoryForAnnotation(Guid annotationId, IEnumerable<Guid> messageIds) { }

        public virtual void DeleteCorrespondenceHistoryForAnnotation(Guid annotationId) { }

        public virtual bool IsEnabled { get; set; }

        public virtual object GetObjectCard(Guid annotationId, int remarkTypeId, bool isInEditMode, bool showCreatedModifiedBy) { return null; }

        /// <summary>
        /// Without a card there is nothing to reject.
        /// </summary>
        public virtual bool ValidateAttributesBeforeSubmit(object iObjectCard) { return true; }

        public virtual DateTime? CurrentBuilderVersion() { return null; }

        public virtual bool ShowSaveConfirmationDialog() { return false; }

        public virtual object GetAnnotationSearchStates() { return null; }

        public virtual object GetStatesInfo(Guid annotationId) { return null; }

        public virtual long GetMetadataVersion() { return 0; }

        public virtual object GetElementBookUtils() { return null; }

        public virtual object GetNavigationProvider() { return null; }

        public virtual void ExtendAnnotationsListContextMenu(object iContextMenuBuilder, IEnumerable<Guid> selectedAnnotationsIds) { }

        public virtual void ExtendAnnotationsListToolbar(object iToolbarBuilder, IEnumerable<Guid> selectedAnnotationsIds) { }

        public virtual IEnumerable<Tuple<Guid, Guid>> GetActualAnnotationsCopiedIdActualIdPairs()
        {
            return Enumerable.Empty<Tuple<Guid, Guid>>();
        }

        public virtual bool CanCopyAnnotationToClipboard => false;

        public virtual void CopyAnnotationToClipboard(Guid annotationId) { }

        public virtual bool CanShowSharingSettings => false;

        public virtual void ShowSharingSettings(IEnumerable<Guid> annotationsIds) { }

        public virtual void NavigateTo(Guid targetId) { }

        public virtual IEnumerable<RemarkTypeProxy> GetAvailableAnnotationTypes()
        {
            return Enumerable.Empty<RemarkTypeProxy>();
        }

        public virtual IAnnotationFilters GetAnnotationFilters(IAnnotationHandlerBase annotationHandler) { return null; }

        public virtual void SetState(Guid[] annotationIds, string attribute, Guid stateTo) { }
    }
}
