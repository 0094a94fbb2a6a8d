/*
 * Holds two ints, Order and Position, for one entry of IPerson.Positions.
 */
namespace Welletec.Pilot.SDK
{
    public interface IPosition
    {
        int Order { get; }
        int Position { get; }
    }
}
