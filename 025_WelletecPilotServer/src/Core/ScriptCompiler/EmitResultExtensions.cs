/*
 * Converts a Roslyn EmitResult into a ScriptValidationResult. The success flag is copied over.
 * Each diagnostic that is not hidden and lies in source becomes a ScriptDiagnostic with an
 * invariant-culture message, a mapped severity, and a start and length in the script text.
 */
using Microsoft.CodeAnalysis.Emit;
using System;
using System.Globalization;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Core.ScriptCompiler
{
    public static class EmitResultExtensions
    {
        public static ScriptValidationResult AsScriptValidationResult(this EmitResult emitResult)
        {
            var result = new ScriptValidationResult
            {
                IsSuccess = emitResult.Success
            };
            foreach (var diag in emitResult.Diagnostics)
            {
                // Hidden diagnostics are dropped before the location check, so they never reach
                // Convert, which has no case for them and would throw.
                if (diag.Severity != Microsoft.CodeAnalysis.DiagnosticSeverity.Hidden)
                {
                    // Diagnostics with no location in source are skipped, because SourceLocation
                    // needs a span in the script text.
                    if (!diag.Location.IsInSource)
                        continue;
                    // The invariant culture keeps the messages the same whatever the server's
                    // locale.
                    result.Diagnostics.Add(new ScriptDiagnostic
                    {
                        Message = diag.GetMessage(CultureInfo.InvariantCulture),
                        Severity = Convert(diag.Severity),
                        Location = new SourceLocation(diag.Location.SourceSpan.Start, diag.Location.SourceSpan.Length)
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Maps Roslyn severity onto the project's own enum; Hidden or any other value throws
        /// NotImplementedException.
        /// </summary>
        private static DiagnosticSeverity Convert(Microsoft.CodeAnalysis.DiagnosticSeverity severity)
        {
            switch (severity)
            {
                case Microsoft.CodeAnalysis.DiagnosticSeverity.Info:
                    return DiagnosticSeverity.Info;
                case Microsoft.CodeAnalysis.DiagnosticSeverity.Warning:
                    return DiagnosticSeverity.Warning;
                case Microsoft.CodeAnalysis.DiagnosticSeverity.Error:
                    return DiagnosticSeverity.Error;
                default:
                    throw new NotImplementedException(severity.ToString());
            }
        }
    }
}
