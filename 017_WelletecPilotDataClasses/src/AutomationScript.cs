using System.Diagnostics;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// One automation script of the metadata: its triggers as JSON text and its C# code. Binary
    /// wire contract: the ProtoMember numbers must stay stable.
    /// </summary>
    [ProtoContract]
    [DebuggerDisplay("Name = {Name} IsPaused = {IsPaused}")]
    public class AutomationScript
    {
        [ProtoMember(1)]
        public string Name { get; set; }

        /// <summary>
        /// JSON array of trigger definitions.
        /// </summary>
        [ProtoMember(2)]
        public string Triggers { get; set; }

        /// <summary>
        /// A paused script is kept in the metadata but is neither run nor loaded.
        /// </summary>
        [ProtoMember(3)]
        public bool IsPaused { get; set; }

        [ProtoMember(4)]
        public string CSharpCode { get; set; }
    }
}
