/*
 * Clone returns a copy typed as T, which the implementer chooses independently of itself.
 */
namespace Welletec.Pilot.DataClasses
{
    public interface IClonableTo<T>
    {
        T Clone();
    }
}
