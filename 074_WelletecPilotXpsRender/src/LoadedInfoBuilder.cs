/*
 * Builds the item-count text for a loading view. While the listener's loaded count differs from
 * its full count, it reports progress such as "3/10". Once loaded, it reports the count stored by
 * SetCount, which also tells the optional loading changer whether loading continues.
 */
using System.Globalization;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.XpsRender
{
    class LoadedInfoBuilder
    {
        private readonly ILoadedCountListener _listener;
        private readonly ILoadingChanger _loadingChanger;
        private string _contentCount;

        public bool IsLoaded => _listener.LoadedCount == _listener.FullCount;

        public LoadedInfoBuilder(ILoadedCountListener listener, ILoadingChanger loadingChanger)
        {
            _listener = listener;
            _loadingChanger = loadingChanger;
        }

        public string GetContentCount()
        {
            // Before any SetCount call, a loaded state returns null.
            return IsLoaded
                ? _contentCount
                : _listener.LoadedCount + "/" + _listener.FullCount;
        }

        public void SetCount(int count)
        {
            // Zero or negative counts give an empty string, and 5 gives "5".
            _contentCount = count > 0
                ? count.ToString(CultureInfo.InvariantCulture)
                : string.Empty;

            _loadingChanger?.SetLoading(!IsLoaded);
        }
    }
}
