/*
 * Flag set of external task states, each on its own bit, None zero.
 */
using ProtoBuf;
using System;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    [Flags]
    public enum ExternalTaskState
    {
        None = 0,
        InProgress = 1,
        Done = 2,
        IsCanceled = 4,
        Waiting = 8
    }
}
