/*
 * Maps an SDK attribute to its configuration string.
 */
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Data
{
    public interface IConfigurationHelper
    {
        string GetConfiguration(IAttribute attribute);
    }
}
