/*
 * Wraps the host's provider object as IAppProvider and builds one wrapper each for the main,
 * workflow, cache and configurator interfaces at construction. The properties return those same
 * instances on every access, so all callers share them. Calls that return a success flag go
 * through ApiCheck, which throws with the provider's GetLastError text. Calls without a flag
 * forward directly.
 */
namespace Welletec.AppPlugin
{
    internal class AppProviderWrapper : IAppProvider
    {
        private readonly IPluginAppProvider appProvider;
        private readonly IAppMain appMain;
        private readonly IAppWorkFlow appWorkFlow;
        private readonly IAppCache appCache;
        private readonly IAppConfigurator appConfigurator;

        /// <summary>
        /// The sub-wrappers are created eagerly, so each host getter is called once here.
        /// AppCacheWrapper and AppWorkFlowWrapper throw ArgumentNullException if the host hands
        /// back null for theirs.
        /// </summary>
        public AppProviderWrapper(IPluginAppProvider appProvider)
        {
            if (appProvider == null)
                throw new System.ArgumentNullException("appProvider");
            this.appProvider = appProvider;
            appMain = new AppMainWrapper(appProvider.GetAppMain());
            appWorkFlow = new AppWorkFlowWrapper(appProvider.GetAppWorkFlow());
            appCache = new AppCacheWrapper(appProvider.GetAppCache());
            appConfigurator = new AppConfiguratorWrapper(appProvider.GetAppConfigurator());

        }
        private void ApiCheck(bool res)
        {
            if (!res)
                throw new System.Exception(appProvider.GetLastError());
        }

        public IAppMain AppMain
        {
            get { return appMain; }
        }

        public IAppCache AppCache
        {
            get { return appCache; }
        }

        public IAppWorkFlow AppWorkFlow
        {
            get { return appWorkFlow; }
        }

        public IAppConfigurator AppConfigurator
        {
            get { return appConfigurator;}
        }

        /// <summary>
        /// GetAppTitle, GetAppHandle, GetSelectedObjects and RefreshVersion forward with no success
        /// flag and therefore no ApiCheck.
        /// </summary>
        public string GetAppTitle()
        {
            return appProvider.GetAppTitle();
        }

        public int GetAppHandle()
        {
            return appProvider.GetAppHandle();
        }

        public IPluginPDMVersions GetSelectedObjects()
        {
            return appProvider.GetSelectedObjects();
        }

        public void RefreshVersion(int idVersion)
        {
            appProvider.RefreshVersion(idVersion);
        }

        public void SelectObject(int idVersion)
        {
            ApiCheck(appProvider.SelectObject(idVersion));
        }

        public void SelectTask(int idProcess, TTasksFilterExp TasksFilter)
        {
            ApiCheck(appProvider.SelectTask(idProcess, TasksFilter));
        }

        public void SelectMail(int idLetter, TMailFilterExp Filter)
        {
            ApiCheck(appProvider.SelectMail(idLetter, Filter));
        }

        public IPluginTasks GetSelectedTasks()
        {
            IPluginTasks res;
            ApiCheck(appProvider.GetSelectedTasks(out res));
            return res;
        }

        /// <summary>
        /// The host fills Versions and the modal result in one call. Versions reaches the caller
        /// through the out parameter, while the modal result is returned only once ApiCheck passes.
        /// </summary>
        public TModalResultExp GetAttachFromDlg(out IPluginPDMVersions Versions)
        {
            TModalResultExp res;
            ApiCheck(appProvider.GetAttachFromDlg(out Versions, out res));
            return res;
        }

        /// <summary>
        /// All dialog options and the preselected users go to the host untouched, and the chosen
        /// users come back through User.
        /// </summary>
        public TModalResultExp GetUsersFromDlg(bool ADateVisible, bool ASignRoleVisible, bool AMultiselect, bool ACan_I_Am, IPluginUsers ASelectedUsers, out IPluginUsers User)
        {
            TModalResultExp res;
            ApiCheck(appProvider.GetUsersFromDlg(ADateVisible, ASignRoleVisible, AMultiselect, ACan_I_Am, ASelectedUsers, out User, out res));
            return res;
        }

        public void RefreshTasks(int ASelectedRouteId)
        {
            ApiCheck(appProvider.RefreshTasks(ASelectedRouteId));
        }
    }
}
