/*
 * A two-valued result that marks a file as correct or corrupted.
 */
namespace Welletec.Pilot.LocalStorage
{
    public enum FileIntegrity
    {
        Correct,
        Corrupted
    }
}
