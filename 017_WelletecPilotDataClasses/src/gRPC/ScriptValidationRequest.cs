/*
 * Sends one C# script as a string at tag 1 and receives a ScriptValidationResult at tag 1.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DScriptValidationRequest
    {
        [ProtoMember(1)]
        public string CSharpScript { get; set; }
    }

    [ProtoContract]
    public sealed class DScriptValidationResponse
    {
        [ProtoMember(1)]
        public ScriptValidationResult Result { get; set; }
    }
}
