namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// Outcome of a server command. On Fail the reply data carries the serialized exception.
    /// Ok and Error are the same values under the names older clients use.
    /// </summary>
    public enum ServerCommandResult
    {
        Success = 0,
        Fail = 1,

        Ok = Success,
        Error = Fail
    }
}
