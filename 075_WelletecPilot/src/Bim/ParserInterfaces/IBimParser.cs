/*
 * Declares two contracts: a disposable parser with full and delta parse entry points plus settable
 * tuning parameters, and a read-only progress step exposing stage, progress, message and
 * exception.
 */
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimServer.ParserCore;
using Welletec.Pilot.BimUtils;
using log4net;
using System;
using Xbim.Common;

namespace Welletec.Pilot.Bim.ParserInterfaces
{
    /// <summary>
    /// Extending IDisposable means every implementer must also provide Dispose.
    /// </summary>
    public interface IBimParser : IDisposable
    {
        void Parse(ParsingArguments arguments, BimDataProvider dataProvider, BimProgress progress, IBimPathManager pathManager, ILog logger);
        /// <summary>
        /// Takes the same five arguments as Parse, so callers can choose either call with identical
        /// inputs.
        /// </summary>
        void ParseDelta(ParsingArguments arguments, BimDataProvider dataProvider, BimProgress progress, IBimPathManager pathManager, ILog logger);
        MeshSimplificationParams MeshSimplificationParams { get; set; }
        BarSimplificationParams BarSimplificationParams { get; set; }
        OptimizationParams OptimizationParams { get; set; }
        TessellationOptimizationParams TessellationOptimizationParams { get; set; }
        string SaveMeshesDirectory { get; set; }
        Guid SettingsSourceObjectId { get; set; }

    }
    public interface IBimProgressStep
    {
        ServerOperationStatus Stage { get; }
        int Progress { get; }
        string Message { get; }
        /// <summary>
        /// Interface members are public by default, so this modifier has no effect.
        /// </summary>
        public Exception RuntimeException { get; }
    }
}
