namespace Welletec.Pilot.BimConverters.Core.ServerOperations
{
    /// <summary>
    /// Told of every change of the operations journal; the BIM server sends it to the Pilot server
    /// as a custom notification of this name, and the clients then read the operations back.
    /// </summary>
    public interface IBimOperationsCallback
    {
        void OnServerOperationsChanged();
    }
}
