namespace Welletec.Pilot.Bim.SDK.ServerManagerTab
{
    /// <summary>
    /// The BIM manager tab (server operations and settings) among the add-in's open tabs.
    /// </summary>
    public interface IServerManagerTab : ITab
    {
    }
}
