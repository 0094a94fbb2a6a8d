/*
 * Callback that receives the file ids reported as cleanable.
 */
using System.Collections.Generic;
using System;

namespace Welletec.Pilot.ClientCore
{
    public interface ICleanableFileIdsListener
    {
        void UpdateCleanableFileIds(IEnumerable<Guid> fileIds);
    }
}
