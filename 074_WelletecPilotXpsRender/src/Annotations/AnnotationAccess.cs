/*
 * Answers edit-permission questions for one annotation by forwarding them to the annotation proxy,
 * keyed by the annotation's id. Placement rights are the rights on the attribute whose name the
 * container gives as its annotation attribute.
 */
using System;

namespace Welletec.Pilot.XpsRender.Annotations
{
    internal class AnnotationAccess : IAnnotationAccess
    {
        private readonly Guid _annotationObjectId;
        private readonly string _annotationAttributeName;
        private readonly Common.IAnnotationProxy _annotationProxy;

        /// <summary>
        /// Id and attribute name are copied here, so if the container's properties are reassigned
        /// later, this object still uses the values it was built with.
        /// </summary>
        public AnnotationAccess(AnnotationContainerWithAttributes annotation, Common.IAnnotationProxy annotationProxy)
        {
            _annotationObjectId = annotation.Id;
            _annotationAttributeName = annotation.AnnotationAttrName;
            _annotationProxy = annotationProxy;
        }

        public bool CanEditObject()
        {
            return _annotationProxy.CanUserEdit(_annotationObjectId);
        }

        public bool CanEditAttribute(string attributeName)
        {
            return _annotationProxy.CanUserEdit(attributeName, _annotationObjectId);
        }

        public bool CanEditPlacement()
        {
            return CanEditAttribute(_annotationAttributeName);
        }
    }
}
