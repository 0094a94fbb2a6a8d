/*
 * Collapses overlapping "RedPencil" annotations by the same author into groups, reporting each
 * group as one AnnotationInfo with the other members' ids listed as adjacent. MergeAtDocument
 * passes other annotation types straight through, buckets RedPencil ones by page and asks the
 * cacher for each page, and the cacher calls Merge back only when that page changed. Merge orders
 * annotations newest first, builds one candidate group per annotation from pairwise geometry
 * overlap, then folds together groups that share a member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Annotations;
using System.Windows.Media;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public class AnnotationMerger : IAnnotationMerger
    {
        private readonly AnnotationCacher _cacher;
        /// <summary>
        /// When true, GetIntersectionUnions freezes both geometries before each overlap test.
        /// </summary>
        private readonly bool _isBackground;
        public AnnotationMerger(bool isBackground = true)
        {
            _isBackground = isBackground;
            // The cacher holds this merger and calls its Merge whenever a page's cached result is
            // stale.
            _cacher = new AnnotationCacher(this, new MergerHelper());
        }

        public List<AnnotationInfo> MergeAtDocument(IEnumerable<Annotation> annotations)
        {
            var result = new List<AnnotationInfo>();

            var selectedAnnotations = new List<Annotation>();
            foreach (var annotation in annotations)
            {
                // Only annotations whose type name is "RedPencil" are merged; every other
                // annotation becomes its own AnnotationInfo, in input order.
                if (annotation.AnnotationType.Name== "RedPencil")
                {
                    selectedAnnotations.Add(annotation);
                    continue;
                }
                result.Add(new AnnotationInfo(annotation));
            }
            // The set ensures each page is merged once, however many annotations it holds.
            var pages = new HashSet<int>();
            foreach (var annotation in selectedAnnotations)
            {
                pages.Add(AnnotationsHelper.GetObsoleteAnnotationPageNumber(annotation));
            }

            foreach (var pageNumber in pages)
            {
                var pageAnnotations = new List<Annotation>();
                foreach (var annotation in selectedAnnotations)
                {
                    if (pageNumber.Equals(AnnotationsHelper.GetObsoleteAnnotationPageNumber(annotation))) 
                        pageAnnotations.Add(annotation);
                }
                var mergeAnnotations = _cacher.GetAnnotationInfos(pageAnnotations.ToList(), pageNumber).ToList();
                result.AddRange(mergeAnnotations);
            }

            return result;
        }

        public List<List<Annotation>> GetIntersectionUnions(IList<Annotation> annotations)
        {
            var unionGroup = new List<List<Annotation>>();
            // Geometries are fetched once through the cache and stay index-aligned with
            // annotations.
            var geometrys = annotations.Select(a=> _cacher.GetGeometry(a, a.Id, a.LastModificationTime)).ToList();
            for (int i = 0; i < annotations.Count; i++)
            {
                var unionAnnotations = new List<Annotation> { annotations[i] };
                // The last annotation has no later partner, so it gets a singleton group and the
                // loop ends; this also handles a one-element list.
                if (annotations.Count <= (i + 1))
                {
                    unionGroup.Add(unionAnnotations);
                    break;
                }
                for (var j = i + 1; j < annotations.Count; j++)
                {
                    if (_isBackground)
                    {
                        geometrys[i].Freeze();
                        geometrys[j].Freeze();
                    }
                    // Only the first author of each annotation is compared.
                    var isSameAuthor = annotations[i].Authors[0].Equals(annotations[j].Authors[0]);
                    // A non-Empty IntersectionDetail means the filled areas overlap or one
                    // contains the other.
                    if (isSameAuthor && geometrys[i].FillContainsWithDetail(geometrys[j]) != IntersectionDetail.Empty)
                    {
                        unionAnnotations.Add(annotations[j]);
                    }
                }
                unionGroup.Add(unionAnnotations);
            }
            return unionGroup;
        }

        public List<AnnotationInfo> Merge(IEnumerable<Annotation> mergeAnnotations)
        {
            var result = new List<AnnotationInfo>();
            // Newest creation time first, so the first element of each group, used as the
            // AnnotationInfo base below, is its newest member.
            var annotationsToMerge = mergeAnnotations.ToList()
                .OrderByDescending(a => a.CreationTime).ToList();
            var unionGroup = GetIntersectionUnions(annotationsToMerge);
            // The count is re-read on each pass because UnionIfItNeeded removes absorbed groups
            // from the same list it returns. Example: groups {A,B},{B,C},{C} collapse to {A,B,C}
            // on the first pass.
            for (int i = 0; i < (unionGroup.Count - 1); i++)
            {
                unionGroup = (List<List<Annotation>>)UnionIfItNeeded(unionGroup, i);
            }

            foreach (var unionAnnotations in unionGroup)
            {
                // Groups are never empty, since each starts with its own annotation.
                var annotationInfo = new AnnotationInfo(unionAnnotations.FirstOrDefault());
                for (int i = 1; i < unionAnnotations.Count; i++)
                    annotationInfo.AdjacentAnnotationsIds.Add(unionAnnotations[i].Id);
                result.Add(annotationInfo);
            }
            return result;
        }

        /// <summary>
        /// Walks groups after currentIndex from last to first; when one shares a member with the
        /// current group, overlaps with later groups are first folded into it recursively, then it
        /// is unioned into the current group and removed. The list is changed in place and
        /// returned. Example: at index 0 with {A,B},{B,C},{C}, {C} merges into {B,C}, and that
        /// merges into {A,B}, leaving {A,B,C}.
        /// </summary>
        private IList<List<Annotation>> UnionIfItNeeded(IList<List<Annotation>> unionGroup, int currentIndex)
        {
            var index = unionGroup.Count - 1;
            while (index > currentIndex)
            {
                var group = unionGroup[currentIndex];
                if (group.Any((element) => (unionGroup[index]).Contains(element)))
                {
                    unionGroup = UnionIfItNeeded(unionGroup, index);
                    unionGroup[currentIndex] = unionGroup[currentIndex].Union(unionGroup[index]).ToList();
                    unionGroup.Remove(unionGroup[index]);
                }
                index--;
            }

            return unionGroup;
        }
    }
}
