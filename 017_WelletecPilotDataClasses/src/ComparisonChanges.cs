/*
 * Flag set of the object parts a comparison reports as changed, each part on its own bit from 1 up
 * to 256.
 */
using System;

namespace Welletec.Pilot.DataClasses
{
    [Flags]
    public enum ComparisonChanges
    {
        None = 0,
        Fields = 1 << 0,
        Attributes = 1 << 1,
        FileSnapshots = 1 << 2,
        Access = 1 << 3,
        Children = 1 << 4,
        Relations = 1 << 5,
        Subsribers = 1 << 6,
        SecretInfo = 1 << 7,
        Context = 1 << 8,
        /// <summary>
        /// All unions the nine bits, giving 511.
        /// </summary>
        All = Fields | Attributes | FileSnapshots | Access 
                     | Children | Relations | Subsribers 
                     | SecretInfo | Context
    }
}
