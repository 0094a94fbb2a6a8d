/*
 * Protobuf result of script validation: a success flag and a list of diagnostics, each with a
 * message, a severity and a start-and-length location.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class ScriptValidationResult
    {
        /// <summary>
        /// One shared instance with IsSuccess true; every use of Success gets this same object and
        /// its same Diagnostics list.
        /// </summary>
        public static readonly ScriptValidationResult Success = new ScriptValidationResult() {IsSuccess = true};

        [ProtoMember(1)] public bool IsSuccess { get; set; }

        /// <summary>
        /// Created with the object and get-only, so it is never null.
        /// </summary>
        [ProtoMember(2)] public System.Collections.Generic.List<ScriptDiagnostic> Diagnostics { get; } = new System.Collections.Generic.List<ScriptDiagnostic>();
    }

    [ProtoContract]
    public class ScriptDiagnostic
    {
        [ProtoMember(1)] public string Message { get; set; }
        [ProtoMember(2)] public DiagnosticSeverity Severity { get; set; }
        [ProtoMember(3)] public SourceLocation Location { get; set; }
    }

    [ProtoContract]
    public class SourceLocation
    {
        [ProtoMember(1)] public int Start { get; set; }
        [ProtoMember(2)] public int Length { get; set; }

        public SourceLocation() { }

        public SourceLocation(int start, int length)
        {
            Start = start;
            Length = length;
        }
    }
}
