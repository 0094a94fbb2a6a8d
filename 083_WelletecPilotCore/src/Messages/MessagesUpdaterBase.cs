/*
 * Base for message updaters whose AddMessage hook does nothing unless a subclass overrides it.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api;

namespace Welletec.Pilot.Core.Messages
{
    public abstract class MessagesUpdaterBase
    {
        public virtual void AddMessage(DMessage message, ICommonMessageStorage storage)
        {
        }
    }
}
