/*
 * Exports the type configuration parser to MEF and lets the wrapped parser try to read a remarks
 * configuration from a string.
 */
using System.ComponentModel.Composition;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects.ExportObjects
{
  [Export(typeof(ITypeConfigurationParser))]
  public class TypeConfigurationParser : ITypeConfigurationParser
  {
    private readonly ITypeConfigurationParser _parser;

    public TypeConfigurationParser(ITypeConfigurationParser parser)
    {
      _parser = parser;
    }
    public bool TryParseRemarksConfiguration(string configuration, out IRemarksConfiguration remarksConfiguration)
    {
      // On false, the out value is whatever the wrapped parser assigned.
      return _parser.TryParseRemarksConfiguration(configuration, out remarksConfiguration);
    }
  }
}
