namespace Welletec.Pilot.VisualElements.XceedDateTimeControls
{
    /// <summary>
    /// This specifies how text on the spinner should be selected.
    /// </summary>
    public enum AutoSelectBehavior
    {
        /// <summary>
        /// Never automatically select the text.
        /// </summary>
        Never,

        /// <summary>
        /// Automatically select the text, when the spinner gets focus.
        /// </summary>
        OnFocus
    }
}
