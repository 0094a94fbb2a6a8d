namespace Welletec.Pilot.Transport
{
    /// <summary>
    /// Builds the two ends of a connection: the unmarshaller that serves incoming calls and the
    /// marshaller that makes outgoing ones.
    /// </summary>
    public interface IMarshallingFactory
    {
        IUnmarshaller GetUnmarshaller(IImplementationFactory implementationFactory);

        IGetService GetMarshaller(ICallService callService);
    }
}
