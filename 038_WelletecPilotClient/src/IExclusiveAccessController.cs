/*
 * Acquire returns a bool result; Release takes no arguments and returns nothing.
 */
namespace Welletec.Pilot.Client
{
    public interface IExclusiveAccessController
    {
        bool Acquire();
        void Release();
    }
}
