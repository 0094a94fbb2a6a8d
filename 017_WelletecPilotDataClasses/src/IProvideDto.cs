/*
 * Exposes a Dto; covariant out T lets IProvideDto<Derived> serve as IProvideDto<Base>.
 */
namespace Welletec.Pilot.DataClasses
{
    public interface IProvideDto<out T>
    {
        T Dto { get; }
    }
}
