namespace Welletec.Pilot.Transport
{
    /// <summary>
    /// Hands out a proxy for the interface T whose calls go to the other side.
    /// </summary>
    public interface IGetService
    {
        T Get<T>() where T : class;
    }
}
