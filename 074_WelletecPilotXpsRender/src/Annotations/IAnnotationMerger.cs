/*
 * Contract for turning raw annotations into AnnotationInfo lists, either for one page's merge set
 * or for a whole document.
 */
using System.Collections.Generic;
using System.Windows.Annotations;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public interface IAnnotationMerger
    {
        List<AnnotationInfo> Merge(IEnumerable<Annotation> mergeAnnotations);

        List<AnnotationInfo> MergeAtDocument(IEnumerable<Annotation> annotations);
    }
}
