/*
 * Three occurrence modes: must, should and must not.
 */
namespace Welletec.Pilot.ClientCore
{
    public enum Occur
    {
        Must,
        Should,
        MustNot
    }
}
