/*
 * Caches merge results per page and a simplified geometry per annotation id, so the merger
 * recomputes only when a page's annotations change. GetAnnotationInfos compares the incoming page
 * list with a stored map of id to last modification time. A missing page, a different count, or
 * any stored id that is gone or newer sends it to AddOrReplace, which calls back into the merger
 * and replaces both per-page entries together. GetGeometry keeps one frozen geometry per id and
 * rebuilds it only when a later modification time is passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Annotations;
using System.Windows.Media;

namespace Welletec.Pilot.XpsRender.Annotations
{
    internal class AnnotationCacher
    {
        private readonly IAnnotationMerger _merger;
        private readonly IAnnotationMergerHelper _helper;
        private readonly Dictionary<int, Dictionary<Guid, DateTime>> _cachedAnnotations;
        private readonly Dictionary<int, List<AnnotationInfo>> _cachedResult;
        private readonly Dictionary<Guid, Tuple<DateTime, Geometry>> _cachedGeometrys;

        public AnnotationCacher(IAnnotationMerger merger, IAnnotationMergerHelper helper)
        {
            _merger = merger;
            _helper = helper;
            _cachedAnnotations = new Dictionary<int, Dictionary<Guid, DateTime>>();
            _cachedResult = new Dictionary<int, List<AnnotationInfo>>();
            _cachedGeometrys = new Dictionary<Guid, Tuple<DateTime, Geometry>>();
        }

        public IEnumerable<AnnotationInfo> GetAnnotationInfos(List<Annotation> mergeAnnotations, int pageNumber)
        {
            // FirstOrDefault on a dictionary yields a default pair with a null Value when the page
            // is absent, which the null check below relies on.
            var pageData = _cachedAnnotations.FirstOrDefault(p => p.Key == pageNumber);
            // The count check catches added annotations, which the per-id loop below cannot see
            // because it only walks ids already stored.
            if ((pageData.Value == null) || (mergeAnnotations.Count != pageData.Value.Count))
            {
                return AddOrReplace(mergeAnnotations, pageNumber);
            }

            foreach (var annotationPair in pageData.Value)
                if (_helper.WasChanged(annotationPair.Key, annotationPair.Value, mergeAnnotations))
                {
                    return AddOrReplace(mergeAnnotations, pageNumber);
                }

            // A stored page map always has a matching result entry, because AddOrReplace writes
            // both dictionaries together.
            return _cachedResult[pageNumber];
        }

        public Geometry GetGeometry(Annotation annotation, Guid id, DateTime lastModification)
        {
            Geometry geometry;
            // Geometries are frozen so they cannot be modified and can be used from threads other
            // than the one that created them.
            if (!_cachedGeometrys.ContainsKey(id))
            {
                geometry = _helper.MakeSimpleGeometryFromAnnotation(annotation);
                geometry.Freeze();
                _cachedGeometrys.Add(id, new Tuple<DateTime, Geometry>(lastModification, geometry));
            }
            else if (_cachedGeometrys[id].Item1 < lastModification)
            {
                geometry = _helper.MakeSimpleGeometryFromAnnotation(annotation);
                geometry.Freeze();
                _cachedGeometrys[id] = new Tuple<DateTime, Geometry>(lastModification, geometry);
            }
            else
            {
                geometry = _cachedGeometrys[id].Item2;
            }

            return geometry;
        }

        private IEnumerable<AnnotationInfo> AddOrReplace(List<Annotation> mergeAnnotations, int pageNumber)
        {
            // Merge runs before anything is removed, so if it throws, the previous cache entries
            // for the page stay in place.
            var result = _merger.Merge(mergeAnnotations);
            _cachedAnnotations.Remove(pageNumber);
            _cachedResult.Remove(pageNumber);
            _cachedAnnotations.Add(pageNumber, _helper.GetAnnotationPair(mergeAnnotations));
            _cachedResult.Add(pageNumber, result);
            return result;
        }
    }
}
