/*
 * Copies the five values of a settings change into read-only properties. The source is not kept.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Immutable settings change; Dto hands out a new DSettingsChange with the same values.
    /// </summary>
    public class NSettingsChange : INSettingsChange
    {
        /// <summary>
        /// A null source throws a NullReferenceException on the first read.
        /// </summary>
        public NSettingsChange(DSettingsChange source)
        {
            Identity = source.Identity;
            OrgUnitId = source.OrgUnitId;
            PersonId = source.PersonId;
            Key = source.Key;
            Value = source.Value;
        }

        public Guid Identity { get; }
        public int OrgUnitId { get; }
        public int PersonId { get; }
        public string Key { get; }
        public string Value { get; }

        /// <summary>
        /// Each access builds a new DTO from the copied values.
        /// </summary>
        public DSettingsChange Dto => new DSettingsChange
        {
            Identity = Identity,
            OrgUnitId = OrgUnitId,
            PersonId = PersonId,
            Key = Key,
            Value = Value
        };
    }
}
