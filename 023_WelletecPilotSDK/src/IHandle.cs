namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Marks a subscriber of the event aggregator; the messages it takes are given by its
    /// IHandle&lt;TMessage&gt; interfaces.
    /// </summary>
    public interface IHandle
    {
    }

    public interface IHandle<TMessage> : IHandle
    {
        void Handle(TMessage message);
    }
}
