using Welletec.Pilot.RedisConnector.Dto;

namespace Welletec.Pilot.RedisConnector
{
    ///<summary>
    /// Listener of database states for distributed locking control
    ///</summary>
    public interface IRedisDatabaseStateListener
    {
        ///<summary>
        /// Database state changed
        ///</summary>
        void OnDatabaseStateChanged(RedisDatabaseStateData data);
    }
}
