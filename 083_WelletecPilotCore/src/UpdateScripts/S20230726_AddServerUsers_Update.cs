/*
 * Creates two fixed accounts with negative ids, "server" as -2 and "serverAdmin" as -1, and hands
 * each to the caller's updater with an empty string.
 */
using Welletec.Pilot.DataClasses;
using System;

namespace Welletec.Pilot.Core.UpdateScripts
{
    public static class S20230726_AddServerUsers_Update
    {
        /// <summary>
        /// The updater runs twice, for the server user first and then the admin.
        /// </summary>
        public static void Update(Action<DPerson, string> updater)
        {
            // server user
            DPerson serverUser = new DPerson { Id = -2, Login = "server" };
            updater(serverUser, "");

            // server admin
            DPerson serverAdmin = new DPerson { Id = -1, Login = "serverAdmin" };
            updater(serverAdmin, "");
        }

    }
}
