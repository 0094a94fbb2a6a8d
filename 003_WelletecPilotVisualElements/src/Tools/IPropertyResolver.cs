/*
 * Derives a value from a given object and returns it.
 */
namespace Welletec.Pilot.VisualElements.Tools
{
    public interface IPropertyResolver
    {
        object Resolve(object obj);
    }
}
