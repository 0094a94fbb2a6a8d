/*
 * Lock state of an object, with its date and a person id.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.SDK
{
    public interface ILockInfo
    {
        LockState State { get; }
        DateTime Date { get; }
        int PersonId { get; }
    }
}
