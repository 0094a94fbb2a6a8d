/*
 * Internal updater of the local search index. It works either from object changes, taking a
 * postAction callback over a change list, or from chat messages.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    interface ILocalSearchIndexUpdater
    {
        void Update(IReadOnlyList<INChange> changes, Action<IReadOnlyList<INChange>> postAction);
        void Update(IReadOnlyList<INMessage> messages);
    }
}
