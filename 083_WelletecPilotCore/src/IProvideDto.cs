/*
 * A generic contract for objects that expose a data-transfer object of type T.
 */
namespace Welletec.Pilot.Core
{
    public interface IProvideDto<T>
    {
        T Dto { get; }
    }
}
