/*
 * Closable tab content that reacts to org unit, location and reconnect changes, gets and applies
 * TabS state, navigates to targets and tracks whether it is active.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client
{
    public interface ITabContentVewModel : ICanClose
    {
        void NotifyOrgUnitChanged();
        void OnLocationChanged();
        void Reconnect(IContextWrapper context, IMultiSelectManager multiSelectManager);
        bool CloseOnReconnect();
        TabS GetTabState();
        void ApplyTabState(TabS state);
        bool NavigateTo(NavigationTarget navigationTarget);

        void SetIsActive(bool isActive);
    }
}
