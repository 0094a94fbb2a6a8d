namespace Welletec.Pilot.DocumentComparer
{
    /// <summary>
    /// How two documents are compared: not at all, by their text, by text and drawing, or by
    /// laying one page image over the other.
    /// </summary>
    public enum CompareEngineMode
    {
        None,
        Text,
        TextAndGeometry,
        Overlay
    }
}
