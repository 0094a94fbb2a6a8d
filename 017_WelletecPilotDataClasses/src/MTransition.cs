using System;
using System.Diagnostics;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// One transition of a user state machine. Binary wire contract: the ProtoMember numbers must
    /// stay stable.
    /// </summary>
    [ProtoContract]
    [DebuggerDisplay("StateTo = {StateTo} DisplayName = {DisplayName}")]
    public class MTransition : INTransition
    {
        [ProtoMember(1)]
        public Guid StateTo { get; set; }

        [ProtoMember(2)]
        public string DisplayName { get; set; }

        [ProtoMember(3)]
        public string[] AvailableForPositionsSource { get; set; }

        /// <summary>
        /// The positions array is copied.
        /// </summary>
        public MTransition Clone()
        {
            return new MTransition
            {
                StateTo = StateTo,
                DisplayName = DisplayName,
                AvailableForPositionsSource = (string[])AvailableForPositionsSource?.Clone()
            };
        }
    }
}
