/*
 * On dispatcher shutdown, removes every tablet device from WPF's internal stylus input logic by
 * reflection on non-public members. Attach must be given the dispatcher whose shutdown should
 * trigger this, and any exception raised during the teardown is swallowed so that shutdown carries
 * on.
 */
namespace Welletec.Pilot.Client.Tools
{
    using System.Reflection;
    using System.Windows.Input;
    using System.Windows.Threading;

    public static class DisableStylusSupportOnShutdownBehavior
    {
        public static void Attach(Dispatcher dispatcher)
        {
            // The handler runs once shutdown begins; the empty catch keeps reflection failures,
            // such as a member that cannot be found, from breaking the shutdown sequence.
            dispatcher.ShutdownStarted += (o, e) =>
            {
                try
                {
                    DisableWpfTabletSupport();
                }
                catch
                {
                }
            };
        }

        // workaround for
        // https://stackoverflow.com/questions/7829407/wpf-exiting-with-source-file-track-point-data-as-disposed-object-name/11615107#11615107
        private static void DisableWpfTabletSupport()
        {
            var tabletDevices = Tablet.TabletDevices;
            if (tabletDevices.Count > 0)
            {
                // StylusLogic is a non-public instance property of InputManager, so it is read by
                // reflection from the current input manager.
                var inputManagerStylusLogic = typeof(InputManager)
                    .InvokeMember("StylusLogic",
                        BindingFlags.NonPublic | BindingFlags.GetProperty | BindingFlags.Instance,
                        null, InputManager.Current, null);

                if (inputManagerStylusLogic != null)
                {
                    var stylusLogicType = inputManagerStylusLogic.GetType();
                    // Index 0 is removed every time, so the loop relies on each OnTabletRemoved
                    // call shrinking TabletDevices; two devices take two calls.
                    while (tabletDevices.Count > 0)
                    {
                        stylusLogicType.InvokeMember("OnTabletRemoved",
                            BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod,
                            null, inputManagerStylusLogic, new object[] { (uint)0 });
                    }
                }
            }
        }
    }
}
