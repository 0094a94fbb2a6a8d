/*
 * Product-specific WPF application class. It builds its Unity container through the
 * ContainerBootstrapper of this namespace and overrides the PilotApp members that give the product
 * name, tag and virtual drive label.
 */
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Threading;
using Welletec.Pilot.Theme.Tools;
using log4net;
using Welletec.Pilot.Client;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.PilotECM;
using Welletec.Pilot.Pilot;
using Welletec.Pilot.Pilot.FastReports;
using Welletec.Pilot.Pilot.Reports;
using ContainerBootstrapper = Welletec.Pilot.PilotECM.ContainerBootstrapper;

namespace Welletec.Pilot.PilotECM
{
    public partial class App : PilotApp
    {
        public App()
        {
            OnAccessKeyPressedHandler.Enable();
        }

        protected override Unity.IUnityContainer BuildContainer()
        {
            // The alias in the usings picks this namespace's ContainerBootstrapper. The call takes
            // the defaults: licence type 101, no own zip manager and no extra registrations.
            return ContainerBootstrapper.BuildContainer(this);
        }
        public override string GetTag()
        {
            return "Pilot-ECM_";
        }
        public override string GetProductName() => "Pilot-ECM";

        /// <summary>
        /// Forwards to GetProductName, so both members return the same string.
        /// </summary>
        public override string ProductName => GetProductName();

        public override string DriveLabel => "Pilot-ECM Storage";
    }
}
