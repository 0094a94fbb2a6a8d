/*
 * Bundles the optimization and mesh processor settings for a parse, each created up front, with an
 * empty Guid as the default settings source.
 */
using System;

namespace Welletec.Pilot.BimUtils.SettingsData
{
    public class ParserSettings
    {
        public OptimizationSettings OptimizationSettings { get; set; } = new OptimizationSettings();

        public MeshProcessorSettings MeshProcessorSettings { get; set; } = new MeshProcessorSettings();

        public Guid SettingsSource { get; set; } = Guid.Empty;
    }
}
