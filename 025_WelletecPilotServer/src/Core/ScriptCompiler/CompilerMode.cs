/*
 * Lists three compiler modes: Diagnostics, Release and Debug.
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
