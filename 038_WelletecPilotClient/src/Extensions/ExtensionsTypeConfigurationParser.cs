/*
 * Parses a type configuration string for extensions and extracts its remark kinds. The public
 * method builds a TypeConfiguration and passes its remark section to the private overload. That
 * overload copies each kind's color and kind into a new plugin remarks configuration.
 */
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.PluginObjects.CrossDomainObjects;
using Welletec.Pilot.PluginObjects;
using Welletec.Pilot.SDK;
using System;
using RemarkKind = Welletec.Pilot.SDK.RemarkKind;

namespace Welletec.Pilot.Client.Extensions
{
    public class ExtensionsTypeConfigurationParser : ITypeConfigurationParser 
    {
        public bool TryParseRemarksConfiguration(string configuration, out IRemarksConfiguration remarksConfiguration)
        {
            try
            {
                var typeConfiguration = new TypeConfiguration(configuration);
                return TryParseRemarksConfiguration(typeConfiguration.RemarkConfigurations, out remarksConfiguration);
            }
            catch (Exception )
            {
                // Any exception while parsing gives false with an empty configuration, so the out
                // value is never null.
                remarksConfiguration = new PluginRemarksTypeConfiguration();
                return false;
            }
        }

        private bool TryParseRemarksConfiguration(RemarksConfiguration remarkConfiguration,
            out IRemarksConfiguration remarksConfigurationResult)
        {
            // A missing remark section also returns false with an empty configuration, while a
            // present but empty section returns true.
            if (remarkConfiguration == null)
            {
                remarksConfigurationResult = new PluginRemarksTypeConfiguration();
                return false;
            }

            var remarksTypeConfiguration = new PluginRemarksTypeConfiguration();
            foreach (var kind in remarkConfiguration.Kinds)
            {
                var remarkKind = new RemarkKind(kind.Color, kind.Kind);
                remarksTypeConfiguration.Kinds.Add(remarkKind);
            }
            remarksConfigurationResult = remarksTypeConfiguration;
            return true;
        }
    }
}
