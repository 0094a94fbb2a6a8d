namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Names the Pilot user whose user-specific settings are read and written.
    /// </summary>
    public interface IUserNameProvider
    {
        string UserName { get; }
    }
}
