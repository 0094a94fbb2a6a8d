/*
 * Starts the native math kernel from licence key data and sets up the dependency-injection
 * services that the Xbim toolkit uses for IFC parsing. Start enables the math modules and records
 * in two static flags whether the modeler and solver came up, so later calls skip that work.
 * InitParsingService puts Xbim's service collection into IfcService, registers an in-memory model
 * and sends toolkit logging to a Serilog sink supplied by the caller.
 */
using System;
using Welletec.Pilot.BimServer.ParserCore;
using Welletec.Pilot.BimUtils;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Net;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Extensions.Logging;
using Xbim.Common.Configuration;
using Xbim.IO.Memory;

namespace Welletec.Pilot.Bim.ParserCore
{
    /// <summary>Исключение ошибки инициализации BimEngine.</summary>
    public class BimEngineInitializationException : Exception
    {
        public BimEngineInitializationException(string message) : base(message) { }
    }

    /// <summary>Движок Bim.</summary>
    public static class BimEngine
    {
        /// <summary>Тру инициализируем моделлер.</summary>
        private static bool enabledMath;
        /// <summary>Тру инициализируем решатель.</summary>
        private static bool enabledSolver;

        /// <summary>Инициализирует движок.</summary>
        public static void Start()
        {
            var emt = new BimLicenseKeyHolder();
            // The block runs only while both flags are false, so if enabling leaves both false,
            // the next Start call tries again.
            if (!enabledMath && !enabledSolver)
            {
                tool_enabler_c.EnableMathModules(emt.Key, emt.Key.Length, emt.Signature, emt.Signature.Length);
                enabledMath = tool_enabler_c.IsMathModelerEnable();
                enabledSolver = tool_enabler_c.IsMathSolverEnable();
                // After enabling, the kernel is set to the SafeItems multithreaded mode, its fatal
                // error handler is switched off and the calling thread enters a parallel region.
                Net.Math.SetMultithreadedMode(MbeMultithreadedMode.mtm_SafeItems);
                FatalErrorHandler.Enable(false);
                tool_mutex_c.EnterParallelRegion();
            }
        }

        /// <summary>ifc-сервис.</summary>
        public static IServiceCollection IfcService { get; set; }

        /// <summary>Инициализирует сервис парсинга.</summary>
        public static void InitParsingService(ILogEventSink logSink)
        {
            // Строится ранее
            if (XbimServices.Current.IsBuilt && IfcService == null)
                throw new BimEngineInitializationException("IfcService were initialized before BimEngine.");

            // A repeat call after the services are built and captured returns here, so
            // configuration happens once.
            if (XbimServices.Current.IsBuilt && IfcService != null) return;
            XbimServices.Current.ConfigureServices(x => IfcService = x);

            // Конфигурирование логера Serilog
            var loggerFactory = new LoggerFactory();
            // The level switch sets a Debug floor for every sink, so Verbose events are dropped
            // before they reach logSink, even though the sink itself accepts Verbose.
            var logger = new LoggerConfiguration()
                .MinimumLevel.ControlledBy(new LoggingLevelSwitch(LogEventLevel.Debug)) // Минимальный уровень для всех sinks
                .Enrich.FromLogContext()
                .WriteTo.Sink(logSink, LogEventLevel.Verbose) // Минимальный уровень для переданного sink
                .CreateLogger();

            // Задем loggerFactory от Serilog
            loggerFactory.AddSerilog(logger);

            // Конфигурирование IfcService
            IfcService.Clear();
            // Clear removes any registrations already in the captured collection before the
            // toolkit and the memory model are added.
            IfcService.AddXbimToolkit(opt =>
            {
                opt.AddMemoryModel()
                .AddLoggerFactory(loggerFactory);
            });
        }
    }
}
