/*
 * Declares a report repository that adds no behavior of its own and hands every dependency
 * straight to the base projections repository constructor.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.LocalStorage.Messages;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Pilot.Reports
{
    internal class ReportProjectionsRepository : ProjectionsRepository.ProjectionsRepository
    {
        /// <summary>
        /// Both dispatchers have the same interface type, so the compiler would not catch them
        /// trading places; they are forwarded in the same positions they arrive in.
        /// </summary>
        public ReportProjectionsRepository(
            IDataProvider dataProvider,
            IContextThreadDispatcher uiDispatcher,
            ISyncStateProvider syncStateProvider,
            IMessagesProvider messagesProvider,
            IChangeProcessor changeProcessor,
            ISubscriptionManager subscriptionManager,
            IPrioritizedQueue queue,
            IContextThreadDispatcher storageDispatcher)
            : base(dataProvider, uiDispatcher, syncStateProvider, messagesProvider, changeProcessor, subscriptionManager, queue, storageDispatcher)
        {
        }
    }
}
