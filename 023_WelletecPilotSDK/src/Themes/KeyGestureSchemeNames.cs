namespace Welletec.Pilot.Themes
{
    /// <summary>
    /// Which key sends a chat message; the other one adds a new line.
    /// </summary>
    public enum KeyGestureSchemeNames
    {
        CtrlEnterKey,
        EnterKey
    }
}
