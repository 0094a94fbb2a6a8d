/*
 * A single generic method turns a byte array into a value of the type T that the caller chooses.
 */
namespace Welletec.Pilot.SDK.Data
{
    public interface IMessageSerializer
    {
        T Deserialize<T>(byte[] data);
    }
}
