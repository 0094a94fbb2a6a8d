/*
 * The host resolves a filter view model by Type and receives OnFilterChanged notifications.
 */
using System;

namespace Welletec.Pilot.MyAdmin.UserActionJournal.Tools
{
    public interface IFilterViewModelHost
    {
        IFilterViewModel GetFilterViewModel(Type filterViewModelType);
        void OnFilterChanged();
    }
}
