/*
 * Displays and drives annotations inside a document viewer. It shows, updates, disables and clears
 * annotations and selects one by id and markup or by markup object. It tracks edit mode and
 * whether the service is running, and exposes the chat manager and annotation manager. Through
 * ILoadedCountListener it also reports loaded and full counts with a change event.
 */
using System.Windows.Controls.Primitives;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.XpsRender.Annotations.Chat;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.XpsRender.Annotations
{
	public interface IAnnotationControl : ILoadedCountListener
	{
		bool IsSelectedAnnotationInEditMode { get; }
		bool IsAnnotationServiceStarted { get; }
		void ShowAnnotations();
		void UpdateAnnotations();
		void DisableAnnotations();
		void SelectAnnotation(System.Guid annotationId, int markupId, bool suppressPageNavigation);
		void SelectMarkup(AnnotationContainer markup, bool suppressPageNavigation);
		void CreateRedPencilAnnotation(DocumentPageView documentPageView, AddedPathEventArgs addedPathEventArgs, int remarkTypeId);
		bool IsActual { get; set; }
		bool IsActualDocXps { get; }
		void UpdateAnnotation(AnnotationContainerWithAttributes annotation);
		void Clear();
		void DeselectAdorners();
		IAnnotationChatManager ChatManager { get; }
		void ReloadMarkupsOnCancel(AnnotationContainerWithAttributes annotationToRestore);
		IAnnotationManager Manager { get; }
		/// <summary>
		/// Takes the viewer, annotation proxy, document context and context-menu director in one
		/// call.
		/// </summary>
		void LoadAnnotations(IDocumentViewer documentViewerEx, IAnnotationProxy annotationProxy, DocumentContext context, AnnotationsListContextMenuDirector contextMenuDecorator);
		void SetFactory(IAnnotationFactory factory);
		void SetAnnoationDisplayParamsListener(IAnnotationsChangeListener listener);
	}
}
