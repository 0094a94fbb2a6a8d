/*
 * Predicate over a size passed as a long, carried by CleanOperationItem as Condition.
 */
namespace Welletec.Pilot.ClientCore
{
    public delegate bool FileSizeCondition(long size);
}
