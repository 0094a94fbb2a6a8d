/*
 * Bit flags marking which parts of an object differ; None means no difference, and several flags
 * can combine in one value.
 */
using System;

namespace Welletec.Pilot.Core
{
    [Flags]
    public enum ComparisonChanges
    {
        None = 0x0,
        Fields = 0x1,
        Attributes = 0x2,
        FileSnapshots = 0x4,
        Access = 0x8,
        Children = 0x10,
        Relations = 0x20,
        Subsribers = 0x40,
        SecretInfo = 0x80,
    }
}
