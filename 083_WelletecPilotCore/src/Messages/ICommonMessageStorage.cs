/*
 * Declares a sink that accepts DMessage objects one at a time.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Messages
{
    public interface ICommonMessageStorage
    {
        void AddMessage(DMessage message);
    }
}
