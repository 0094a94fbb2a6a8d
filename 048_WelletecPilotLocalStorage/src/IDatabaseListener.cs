/*
 * Receives local database state: Updating, Ready, or Error with the exception.
 */
using System;

namespace Welletec.Pilot.LocalStorage
{
    public interface IDatabaseListener
    {
        void Updating();
        void Ready();
        void Error(Exception exception);
    }
}
