/*
 * Loads bookmarks synchronously for a document context using a tiles manager, with a
 * CancellationToken the loader can check to stop early.
 */
using System.Collections.Generic;
using System.Threading;
using Welletec.Pilot.XpsRender.TileRender;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.Bookmarks
{
    public interface IBookmarkLoader
    {
        List<Bookmark> LoadBookmarks(DocumentContext context, ITilesManager tilesManager, CancellationToken token);
    }
}
