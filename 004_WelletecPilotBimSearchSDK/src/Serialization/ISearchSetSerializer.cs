/*
 * Converts a search set state to JSON and back; the Try form returns whether reading succeeded.
 */
namespace Welletec.Pilot.Bim.Search.SDK.Serialization
{
    public interface ISearchSetSerializer
    {
        string SerializeToJson(SearchSetState searchSetState);

        bool TryDeserializeFromJson(string json, out SearchSetState searchSetState);

        SearchSetState DeserializeFromJson(string json);
    }
}
