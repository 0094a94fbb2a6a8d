using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.LocalStorage.Messages;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Pilot.Reports
{
    /// <summary>
    /// Adds no members; exists as a distinct type for report building while keeping the base
    /// projection repository's behaviour unchanged.
    /// </summary>
    internal class ReportProjectionsRepository : ProjectionsRepository.ProjectionsRepository
    {
        /// <summary>
        /// Passes every dependency straight to the base constructor in the same order, doing no
        /// work of its own.
        /// </summary>
        public ReportProjectionsRepository(
            IDataProvider dataProvider,
            ISyncStateProvider syncStateProvider,
            IMessagesProvider messagesProvider,
            IChangeProcessor changeProcessor,
            ISubscriptionManager subscriptionManager)
            : base(dataProvider, syncStateProvider, messagesProvider, changeProcessor, subscriptionManager)
        {
        }
    }
}
