namespace Welletec.Pilot.DataModifier
{
    /// <summary>
    /// Creates the modifier that builds and applies one set of changes through the backend.
    /// </summary>
    public interface IModifierFactory
    {
        IModifier GetModifier(IBackend backend);
    }
}
