namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    /// <summary>
    /// Resolves a clash by an index before the extension: "plan.dwg" gives "plan (1).dwg"; a folder
    /// "Docs" gives "Docs (1)".
    /// </summary>
    public class AddIndexStrategy : IResolveConflictStrategy
    {
        public string ResolveName(int conflictIndex, string desiredName, bool isDirectory = false)
        {
            var extension = isDirectory ? string.Empty : System.IO.Path.GetExtension(desiredName);
            var name = desiredName.Substring(0, desiredName.Length - extension.Length);
            return $"{name} ({conflictIndex}){extension}";
        }
    }
}
