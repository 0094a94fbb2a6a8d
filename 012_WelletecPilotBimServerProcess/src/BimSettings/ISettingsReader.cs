/*
 * Reads settings at three scopes. Service and common settings take no key, mesh and optimization
 * settings are read per model part, and parser settings are read per target object.
 */
using System;
using Welletec.Pilot.BimUtils.SettingsData;

namespace Welletec.Pilot.BimServer.Process.BimSettings
{
    public interface ISettingsReader
    {
        ServiceSettings ReadServiceSettings();
        CommonSettings ReadCommonSettings();
        MeshProcessorSettings ReadMeshProcessorSettings(Guid modelPartId);
        OptimizationSettings ReadOptimizationSettings(Guid modelPartId);
        ParserSettings ReadParserSettings(Guid targetObjectId);
    }
}
