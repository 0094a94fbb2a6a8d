/*
 * Callback that receives a whole set of file ids in a single call.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.ProjectionsRepository
{
    public interface ICleanableFileIdsListener
    {
        void UpdateCleanableFileIds(IEnumerable<Guid> fileIds);
    }
}
