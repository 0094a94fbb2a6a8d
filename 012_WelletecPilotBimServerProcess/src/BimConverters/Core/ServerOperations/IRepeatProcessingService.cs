namespace Welletec.Pilot.BimConverters.Core.ServerOperations
{
    /// <summary>
    /// The service that processes files again on request; it is also the file operation manager
    /// and the rebuild manager.
    /// </summary>
    public interface IRepeatProcessingService
    {
    }
}
