/*
 * Lists the possible states of a search engine, including connection progress and errors.
 */
namespace Welletec.Pilot.MyAdmin.SearchServer
{ 
    /// <summary>
    /// Состояние поискового движка
    /// </summary>
    public enum SearchServerState
    {
        None,
        NoConnectionRequired,
        NotSupported,
        Connecting,
        Connected,
        Error,
    }
}
