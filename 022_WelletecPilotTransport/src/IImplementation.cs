namespace Welletec.Pilot.Transport
{
    /// <summary>
    /// An object that serves one interface, with its methods found by name and argument count.
    /// </summary>
    public interface IImplementation
    {
        object Obj { get; }

        CachedMethodInfo GetMethod(string methodName, int paramCount);
    }
}
