/*
 * Dashboard service with object and task history providers, initialization and saving.
 */
namespace Welletec.Pilot.Client
{
    public interface INewTabDashboardService
    {
        IDashboardHistoryProvider ObjectsProvider { get; }
        IDashboardHistoryProvider TasksProvider { get; }
        void Initialize();
        void Save();
    }
}
