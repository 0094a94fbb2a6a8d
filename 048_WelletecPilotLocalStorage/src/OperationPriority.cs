/*
 * Five priority levels from Min to Max, with the default values 0 through 4.
 */
namespace Welletec.Pilot.LocalStorage
{
    public enum OperationPriority
    {
        Min,
        Low,
        Normal,
        High,
        Max
    }
}
