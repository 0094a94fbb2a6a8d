/*
 * Exposes a type configuration parser to plugins. TryParseRemarksConfiguration forwards the
 * configuration string and passes back the out result unchanged from the wrapped parser. The
 * constructor rejects a null parser.
 */
using System;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    public class TypeConfigurationParserHost : ITypeConfigurationParser
    {
        private readonly ITypeConfigurationParser _configurationParser;

        public TypeConfigurationParserHost(ITypeConfigurationParser configurationParser)
        {
            _configurationParser = configurationParser ?? throw new ArgumentNullException(nameof(configurationParser));
        }

        public bool TryParseRemarksConfiguration(string configuration, out IRemarksConfiguration remarksConfiguration)
        {
            return _configurationParser.TryParseRemarksConfiguration(configuration, out remarksConfiguration);
        }

        #region Implementation of IDisposable

        /// <summary>
        /// Empty: the wrapped parser is not disposed here, so it stays owned by whoever supplied
        /// it.
        /// </summary>
        public void Dispose() { }

        #endregion
    }
}
