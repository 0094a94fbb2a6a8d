using System;

namespace Welletec.Pilot.Client
{
    public interface ITabsService
    {
        void ShowObject(Guid objectId);
        void AddNewTabForComparing(Tuple<Guid, DateTime?> historyTuple);
        /// <summary>
        /// Switches the active tab from one tab to another.
        /// </summary>
        void ActivateTabRelatevlyAnother(ITab fromTab, ITab toTab);
    }
}
