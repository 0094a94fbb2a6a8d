/*
 * Read-only separator and per-item format strings for a templated argument.
 */
namespace Welletec.Pilot.DataClasses
{
    public interface IArgumentTemplate
    {
        string Separator { get; }

        string ItemFormat { get; }
    }
}
