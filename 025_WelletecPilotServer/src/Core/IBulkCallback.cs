using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Core
{
    /// <summary>
    /// Contract through which the server fans change notices out to connected clients, one notice
    /// kind per method. All change notices are scoped by a database name, so a receiver can route
    /// each notice to the clients registered for that database. The five NotifyChangeset overloads
    /// are resolved by the static type of the changeset argument. A caller holding a value typed as
    /// a common base or as object will not reach the intended overload. Custom notifications choose
    /// receivers through a predicate over token strings, while settings changes take an explicit
    /// list of logins together with a session id. UnregisterCallback drops the registration for
    /// every user of a database, whereas UnregisterCallbackLogin drops it for a single login only.
    /// </summary>
    public interface IBulkCallback
    {
        /// <summary>
        /// Notify other users about object changes
        /// </summary>
        /// <param name="database">database name where changes happened</param>
        /// <param name="changeset">changes</param>
        void NotifyChangeset(string database, DChangeset changeset);

        /// <summary>
        /// Notify other users about person changes
        /// </summary>
        /// <param name="database">database name where changes happened</param>
        /// <param name="changeset">person changes</param>
        void NotifyChangeset(string database, PersonChangeset changeset);

        /// <summary>
        /// Notify other users about organisation unit changes
        /// </summary>
        /// <param name="database">database name where changes happened</param>
        /// <param name="changeset">organisation changes</param>
        void NotifyChangeset(string database, OrganisationUnitChangeset changeset);


        /// <summary>
        /// Notify other users about metadata changes 
        /// </summary>
        /// <param name="database">database name where changes happened</param>
        /// <param name="changeset">metadata changes</param>
        void NotifyChangeset(string database, DMetadataChangeset changeset);

        /// <summary>
        /// Notify other users about search object changes 
        /// </summary>
        /// <param name="database">database name where changes happened</param>
        /// <param name="changeset">search object changes</param>
        void NotifyChangeset(string database, DSearchResult changeset);

        /// <summary>
        /// Notify other users about custom notification 
        /// </summary>
        /// <param name="database">database name where changes happened</param>
        /// <param name="name">notification name</param>
        /// <param name="tokenFilter">token filter</param>
        /// <param name="data">custom data</param>
        void NotifyCustomNotification(string database, string name, System.Predicate<string> tokenFilter, byte[] data);


        /// <summary>
        /// Notify other users about settings change
        /// </summary>
        /// <param name="database">database name where changes happened</param>
        /// <param name="logins">users who receive notification</param>
        /// <param name="sessionId">session id</param>
        /// <param name="settingsChange">settings changes</param>
        void NotifySettingsChangeset(string database, System.Collections.Generic.List<string> logins, System.Guid sessionId, DSettingsChange settingsChange);


        /// <summary>
        /// UnRegister client callback for current database name
        /// </summary>
        void UnregisterCallback(string database);

        /// <summary>
        /// UnRegister client callback for current database name for specific login
        /// </summary>
        /// <param name="databaseName">database name</param>
        /// <param name="login">user login</param>
        void UnregisterCallbackLogin(string databaseName, string login);

    }
}
