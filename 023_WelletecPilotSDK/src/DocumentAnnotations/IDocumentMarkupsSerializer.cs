/*
 * Turns a markups attribute value held as bytes into an array of DocumentMarkup.
 */
namespace Welletec.Pilot.SDK.DocumentAnnotations
{
    public interface IDocumentMarkupsSerializer
    {
        DocumentMarkup[] DeserializeMarkups(byte[] markupsAttrValue);
    }
}
