/*
 * Checks that a server-trigger script stays unserved while the extensions have no activities, and
 * that after they load, a metadata-change notice with the same version puts the new activity in
 * the registry. The extension manager is a DispatchProxy whose answers depend on one flag. The
 * test flips that flag between building the handler and sending the notice.
 */
using System;
using System.Reflection;
using Welletec.Pilot.Automation;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.AutomationScripts.Activities;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.Extensions;
using Welletec.Pilot.ServerExtensions.SDK;
using Xunit;

namespace Welletec.Pilot.Tests
{
    // 036's automation event handler as the server joins it with its extensions' activities.
    public class AutomationEventHandlerTests
    {
        /// <summary>
        /// Extension activities that change while the metadata stays at its version are taken:
        /// the definitions are rebuilt, so a script's step naming the new activity is served.
        /// </summary>
        [Fact]
        public void Extension_activity_loaded_later_is_registered_under_the_same_metadata()
        {
            var metadata = new DMetadata { Version = 3 };
            // The trigger fires on object creation on the server and runs one step, the activity
            // Stamp, which exists only once the extensions load.
            metadata.AutomationConfig.Add(new AutomationScript { Name = "stamp", Triggers = "[{\"when\":\"objectCreated\",\"params\":{\"triggerType\":\"Server\"},\"then\":[{\"activity\":\"Stamp\"}]}]" });
            var extensions = DispatchProxy.Create<IServerExtensionManager, Extensions>();
            var activities = new ServerExtensionActivityService(extensions);
            var services = new AutomationServiceProvider();
            services.RegisterService<IAutomationLogger>(new AutomationLoggerAdapter());
            services.RegisterService<IExternalActivityTypeService>(new ExternalActivityTypeService(Type.EmptyTypes));
            services.RegisterService<IExtensionsActivityService>(activities);
            var registry = new ActivityRegistryService();
            services.RegisterService<IActivityRegistryService>(registry);
            // Only the construction matters: the handler reads its services, and the test then
            // inspects the registry it was given.
            new AutomationEventHandler(services, new AutomationEventAnalyzer(), new NMetadata(metadata), TriggerType.Server, b => new ModifierBase(b, false));
            Assert.Empty(registry.GetActivitiesOfType<ExtensionActivityAdapter>());

            ((Extensions)(object)extensions).Loaded = true;
            // The same metadata object, still at version 3, is passed again.
            activities.OnMetadataChanged(new NMetadata(metadata));

            Assert.Equal("Stamp", Assert.Single(registry.GetActivitiesOfType<ExtensionActivityAdapter>()).Name);
        }

        // The server's extensions: one activity named Stamp once they are loaded.
        public class Extensions : DispatchProxy
        {
            /// <summary>
            /// New proxies start with this false, including the activity proxies made below.
            /// </summary>
            public bool Loaded;

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                // Every property getter named Name, on the manager or an activity proxy, answers
                // Stamp.
                if (targetMethod.Name == "get_Name")
                    return "Stamp";
                var type = targetMethod.ReturnType.GetGenericArguments()[0];
                // A call whose return type has IServerActivity as its generic argument gets a
                // one-element array once Loaded is true; any other call gets an empty array of its
                // element type.
                var resolved = Array.CreateInstance(type, Loaded && type == typeof(IServerActivity) ? 1 : 0);
                if (resolved.Length == 1)
                    resolved.SetValue(DispatchProxy.Create<IServerActivity, Extensions>(), 0);
                return resolved;
            }
        }
    }
}
