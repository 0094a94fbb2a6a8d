/*
 * A service registry that exposes security and settings serialization directly and registers or
 * looks up further services by type.
 */
using Welletec.Pilot.BimViewer.Security;
using Welletec.Pilot.BimViewer.Tools.SettingsSerialization;

namespace Welletec.Pilot.BimViewer.Data.Services {
    public interface IBimServices {

        ISecurityService SecurityService { get; }

        ISettingsSerializer SettingsSerializer { get; }

        void RegisterService<T>(T service);

        /// <summary>
        /// The class constraint limits lookups to reference types.
        /// </summary>
        T GetService<T>() where T : class;
    }
}
