/*
 * Defines a contract for objects that expose an icon of unspecified type.
 */
namespace Welletec.Pilot.XpsRender
{
    public interface ITabIconProvider
    {
        /// <summary>
        /// Typed as object, so consumers must cast it to a concrete type.
        /// </summary>
        object Icon { get; }
    }
}
