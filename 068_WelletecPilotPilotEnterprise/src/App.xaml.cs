/*
 * Enterprise edition of the WPF application: it subclasses PilotApp, hands dependency wiring to
 * ContainerBootstrapper, and overrides the tag, product name and storage drive label with
 * Enterprise values.
 */
using System.Windows;
using Welletec.Pilot.Pilot;
using Welletec.Pilot.Theme.Tools;
using Unity;

namespace Welletec.Pilot.PilotEnterprise
{
    public partial class App : PilotApp
    {
        static App()
        {
            // Set in the static constructor so it applies before any App instance or TextBox
            // exists; WPF accepts this preference only before it is first read.
            FrameworkCompatibilityPreferences.KeepTextBoxDisplaySynchronizedWithTextProperty = false;
        }

        public App()
        {
            OnAccessKeyPressedHandler.Enable();
        }

        protected override IUnityContainer BuildContainer()
        {
            return ContainerBootstrapper.BuildContainer(this);
        }

        public override string GetTag()
        {
            return "Pilot-ICE_Enterprise_";
        }

        public override string GetProductName()
        {
            return "Pilot-ICE Enterprise";
        }

        public override string ProductName => GetProductName();

        public override string DriveLabel => "Pilot-Enterprise Storage";
    }
}
