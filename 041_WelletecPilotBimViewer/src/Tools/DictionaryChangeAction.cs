/*
 * Names the two kinds of dictionary change: an entry added or an entry removed.
 */
namespace Welletec.Pilot.BimViewer.Tools
{
    public enum DictionaryChangeAction
    {
        Add,
        Remove
    }
}
