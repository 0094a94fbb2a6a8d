using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.Controls.ObjectCard.UniqueVerification
{
    // The part of ValueUniquenessChecker that the search listener's IDispatchingListener asks for:
    // the results only complete a TaskCompletionSource, so they run on the calling thread.
    partial class ValueUniquenessChecker
    {
        public IContextThreadDispatcher Dispatcher { get; } = new DummyDispatcher();
    }
}
