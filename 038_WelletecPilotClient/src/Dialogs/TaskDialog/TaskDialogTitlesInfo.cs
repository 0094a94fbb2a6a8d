namespace Welletec.Pilot.Client.Dialogs.TaskDialog
{
    /// <summary>
    /// The texts of a per-item confirmation dialog in a batch: its title and subtitle, and the
    /// title and subtitle of the continue and skip choices; HideCancel leaves out the cancel choice.
    /// </summary>
    public class TaskDialogTitlesInfo
    {
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string ContinueTitle { get; set; }
        public string ContinueSubtitle { get; set; }
        public string SkipTitle { get; set; }
        public string SkipSubtitle { get; set; }
        public bool HideCancel { get; set; }
    }
}
