namespace Welletec.Pilot.Transport
{
    /// <summary>
    /// Resolves the implementation that serves calls made on the named interface.
    /// </summary>
    public interface IImplementationFactory
    {
        IImplementation GetImplementation(string interfaceName);
    }
}
