namespace Welletec.Pilot.MyAdmin.UserActionJournal
{
    /// <summary>
    /// A column of a journal grid as the view orders it: its id and its header.
    /// </summary>
    public class JournalColumnInfo
    {
        public JournalColumnInfo(string id, string header)
        {
            Id = id;
            Header = header;
        }

        public string Id { get; }

        public string Header { get; }
    }
}
