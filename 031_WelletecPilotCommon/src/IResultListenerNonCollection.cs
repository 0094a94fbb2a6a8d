/*
 * Receives a single T value with a LoadResultKind; T is contravariant.
 */
namespace Welletec.Pilot.Common
{
    public interface IResultListenerNonCollection<in T>
    {
        void Notify(T messages, LoadResultKind resultKind);
    }
}
