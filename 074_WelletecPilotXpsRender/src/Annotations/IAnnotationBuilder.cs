/*
 * Builds and holds a document's annotation set. It starts or cancels loading and reports loaded
 * and full counts. It exposes current and actual versions and lets callers query, add, filter or
 * delete annotations by id. The interface extends IDisposable, so the owner must dispose the
 * builder when finished.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public interface IAnnotationBuilder: IDisposable
    {
        void BuildAnnotations();
        void CancelAnnotationLoading();
        int FullCount { get; }
        int LoadedCount { get; }
        bool IsActualDocXps { get; }
        DateTime? CurrentVersion { get; }
        DateTime ActualVersion { get; }
        bool HasAnnotationsFolder { get; }

		AnnotationContainerWithAttributes GetAnnotation(Guid outlineId);
        IReadOnlyList<(string, INUserState)> GetStates(Guid annotationId);
        void DeleteAnnotations(IEnumerable<Guid> ids);
        IEnumerable<AnnotationContainerWithAttributes> GetAnnotations();
		void SetLoadedAnnotation(AnnotationContainerWithAttributes annotation);
		void SetAnnotationsFilter(string selectedFilter);
		void AddAnnotation(AnnotationContainerWithAttributes argsAnnotation);
	}
}
