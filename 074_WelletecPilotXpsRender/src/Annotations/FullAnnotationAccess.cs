/*
 * Permission set that grants everything: object, any attribute and placement all return true
 * without consulting anything.
 */
namespace Welletec.Pilot.XpsRender.Annotations
{
    internal class FullAnnotationAccess : IAnnotationAccess
    {
        public bool CanEditObject()
        {
            return true;
        }

        public bool CanEditAttribute(string attributeName)
        {
            return true;
        }

        public bool CanEditPlacement()
        {
            return true;
        }
    }
}
