/*
 * Permission checks for editing an annotation's object, one named attribute, or its placement.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public interface IAnnotationAccess
    {
        bool CanEditObject();
        bool CanEditAttribute(string attributeName);
        bool CanEditPlacement();
    }
}
