/*
 * Returns a clone as type T, letting interfaces such as INObject yield a DObject.
 */
namespace Welletec.Pilot.Core
{
    public interface IClonableTo<T>
    {
        T Clone();
    }
}
