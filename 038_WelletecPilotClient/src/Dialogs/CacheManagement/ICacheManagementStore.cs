/*
 * Stores cache clearing choices: general options as a positional list of flags, and extension
 * options as a map from name to flag.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.Client.Dialogs.CacheManagement
{
    internal interface ICacheManagementStore
    {
        void SetClearOptions(IEnumerable<bool> options);
        IList<bool> GetClearOptions();

        Dictionary<string, bool> GetExtensionsClearOptions();
        void SetExtensionsClearOptions(Dictionary<string, bool> options);
    }
}
