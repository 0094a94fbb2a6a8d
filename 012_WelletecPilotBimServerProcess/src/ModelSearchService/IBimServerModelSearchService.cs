/*
 * Builds three index readers over a list of model parts: search, node info and parent-to-children.
 * They come back as a tuple, and exception text is passed back through an out string.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Bim.Search.SDK.Searchers;
using Welletec.Pilot.BimUtils.BimModelChecker;
using Welletec.Pilot.BimUtils.CollisionDetector;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process.ModelSearchService
{
    public interface IBimServerModelSearchService : IDisposable
    {
        (IModelSearchIndexReader searchIndexReader, INodeInfoIndexReader nodeInfoIndexReader, IParentToChildrenIndexReader parentToChildrenIndexReader) BuildReader(List<INObject> modelParts,
            out string exceptions);
    }
}
