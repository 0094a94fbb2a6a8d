/*
 * Called on connection with the database info and whether the connection is online.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    public interface IRemoteConnectionListener
    {
        void Connected(DDatabaseInfo info, bool isOnline);
    }
}
