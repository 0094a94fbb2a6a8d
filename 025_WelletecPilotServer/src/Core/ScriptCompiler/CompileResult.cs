/*
 * Pairs Roslyn's emit outcome and diagnostics with the loaded assembly, which is null when the
 * emit failed or no load was done.
 */
using Microsoft.CodeAnalysis.Emit;
using System.Reflection;

namespace Welletec.Pilot.Server.Core.ScriptCompiler
{
	public class CompileResult
	{
		public EmitResult EmitResult { get; }
		public Assembly Assembly { get; }

		public CompileResult(EmitResult emitResult, Assembly assembly)
		{
			EmitResult = emitResult;
			Assembly = assembly;
		}
	}
}
