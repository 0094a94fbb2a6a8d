/*
 * Purposes a document can be used for. Values are implicit, numbered 0 to 5 in declaration order,
 * so reordering changes them.
 */
namespace Welletec.Pilot.XpsRender.Tools
{
    public enum DocumentUsageArea
    {
        Original,
        TextOnly,
        Signatures,
        Annotations,
        Empty,
        PdfStamps
    }
}
