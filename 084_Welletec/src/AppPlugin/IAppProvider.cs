/*
 * Declares what the host application exposes to a plugin. This includes its title and an int
 * handle, four service objects reached through properties, selection and refresh of versions,
 * tasks and mail, and dialogs that return a TModalResultExp with the chosen items in an out
 * parameter.
 */
using System;

namespace Welletec.AppPlugin
{
    public interface IAppProvider
    {
        String GetAppTitle();
        int GetAppHandle();

        IAppMain AppMain { get; }
        IAppWorkFlow AppWorkFlow { get; }
        IAppCache AppCache { get; }
        IAppConfigurator AppConfigurator { get; }
        IPluginPDMVersions GetSelectedObjects();
        void RefreshVersion(int idVersion);
        void SelectObject(int idVersion);
        void SelectTask(int idProcess, TTasksFilterExp TasksFilter);
        void SelectMail(int idLetter, TMailFilterExp Filter);
        IPluginTasks GetSelectedTasks();
        TModalResultExp GetAttachFromDlg(out IPluginPDMVersions Versions);
        TModalResultExp GetUsersFromDlg(Boolean ADateVisible, Boolean ASignRoleVisible, Boolean AMultiselect, Boolean ACan_I_Am, IPluginUsers ASelectedUsers, out IPluginUsers User);
        void RefreshTasks(int ASelectedRouteId);
    }
}
