using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process.Data
{
    /// <summary>
    /// Sends the file bodies a changeset brings to the server's file archive before the changeset
    /// itself is applied.
    /// </summary>
    public interface IChangesetUploader
    {
        void Upload(DChangesetData changeset);
    }
}
