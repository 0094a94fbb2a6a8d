/*
 * Publishing operations for ECM storage; Publish takes an optional reason, which is null by
 * default.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.VirtualFileSystem
{
    public interface IEcmStorageController
    {
        void Publish(IEnumerable<string> filenames, string reason = null);

        void AppendPublish(IEnumerable<string> filenames);

        void UpdateFilesAttributes(IEnumerable<string> filenames);
    }
}
