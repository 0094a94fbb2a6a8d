using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.BimServer.Process.BimModelChecker;
using Welletec.Pilot.BimServer.Process.CollisionDetector;
using Welletec.Pilot.BimServer.Process.ObjectCreate;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.BimServer.Process.Data
{
    /// <summary>
    /// Central data access that combines the backend, messaging and modifier roles. It resolves
    /// types by name or id and hands out modifiers for objects, BIM objects, collision results and
    /// model-check results.
    /// </summary>
    public interface IDataSource : IBackend, IMessagesBackend, IModifierBackend
    {
        INType GetType(string name);
        INType GetType(int typeId);
        IEnumerable<INType> GetTypes(IEnumerable<string> names);

        IBimObjectModifier GetBimModifier();
        IModifier GetModifier();
        ICollisionModifier GetCollisionResultsModifier();
        IBimModelCheckerModifier GetBimModelCheckModifier();

        /// <summary>
        /// Listeners are registered per object id and removed with the same ids. WaitChangeSetAsync
        /// waits on a change set identified by a Guid.
        /// </summary>
        void Subscribe(IEnumerable<Guid> ids, IObjectChangeListener listener);
        void Unsubscribe(IEnumerable<Guid> ids, IObjectChangeListener listener);
        Task WaitChangeSetAsync(Guid identity);
    }
}
