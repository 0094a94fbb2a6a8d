namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// The name a server command is registered and invoked under (IServerCommandApi): the name of
    /// the command interface, followed by the processor's name when one is given, so several
    /// processors can serve one interface.
    /// </summary>
    public static class CommandNameParser
    {
        private const char SEPARATOR = '-';

        public static string GetCommandName(string interfaceName, string processorName)
        {
            return string.IsNullOrEmpty(processorName) ? interfaceName : interfaceName + SEPARATOR + processorName;
        }
    }
}
