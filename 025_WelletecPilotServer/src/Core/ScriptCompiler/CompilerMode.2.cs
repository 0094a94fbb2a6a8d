/*
 * Lists three script compilation modes: diagnostics, release and debug.
 */
namespace Welletec.Pilot.Server.Core.ScriptCompiler
{
    public enum CompilerMode
    {
        Diagnostics,
        Release,
        Debug
    }
}
