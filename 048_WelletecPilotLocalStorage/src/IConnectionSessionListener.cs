/*
 * A contract with a single event, raised when the connection session changes.
 */
using System;

namespace Welletec.Pilot.LocalStorage
{
    public interface IConnectionSessionListener
    {
        event EventHandler ConnectionSessionChanged;
    }
}
