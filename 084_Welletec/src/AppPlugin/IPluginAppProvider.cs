namespace Welletec.AppPlugin
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// What the PDM host hands a plugin in IPlugin.Init: its main, workflow, cache and configurator
    /// APIs, the selection and the host's dialogs. Calls that can fail return a success flag and
    /// GetLastError tells why.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPluginAppProvider
    {
        string GetLastError();
        string GetAppTitle();
        int GetAppHandle();
        IPluginAppMain GetAppMain();
        IPluginAppWorkFlow GetAppWorkFlow();
        IPluginAppCache GetAppCache();
        IPluginAppConfigurator GetAppConfigurator();
        IPluginPDMVersions GetSelectedObjects();
        void RefreshVersion(int idVersion);
        Boolean SelectObject(int idVersion);
        Boolean SelectTask(int idProcess, TTasksFilterExp TasksFilter);
        Boolean SelectMail(int idLetter, TMailFilterExp Filter);
        Boolean GetSelectedTasks(out IPluginTasks res);
        Boolean GetAttachFromDlg(out IPluginPDMVersions Versions, out TModalResultExp res);
        Boolean GetUsersFromDlg(bool ADateVisible, bool ASignRoleVisible, bool AMultiselect, bool ACan_I_Am, IPluginUsers ASelectedUsers, out IPluginUsers User, out TModalResultExp res);
        Boolean RefreshTasks(int ASelectedRouteId);
    }
}
