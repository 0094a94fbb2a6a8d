/*
 * A no-op pipeline: install, uninstall and dispose do nothing, and no installed folder is
 * reported.
 */
namespace Welletec.Pilot.Client.Extensions
{
    internal class DummyPipeline : IPipeline
    {
        public string InstalledFolder { get { return null; } }
        public void Install(ExtensionSpecification spec)
        { }

        public void Uninstall()
        { }

        public void Dispose()
        { }
    }
}
