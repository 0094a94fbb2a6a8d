/*
 * A folder in the virtual file system. It looks up children by name and derives child names. It
 * invalidates names, optionally ignoring an opened handle. It adds, removes and hides children and
 * reacts when a child is closed. It exposes its children, emptiness, name, path, root and
 * visibility status, can invalidate its state, and reloads secret items.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem
{
    public interface IFolderItem : IItem
    {
        ProjectItem GetItemByName(string name);
        string GetChildName(ProjectItem projectItem);
        void InvalidateName(ProjectItem projectItem, bool ignoreOpenedHandle);
        void AddChild(ProjectItem child);
        void RemoveChild(ProjectItem child);
        void HideChild(ProjectItem child);
        void OnChildClosed(ProjectItem projectItem);
        IEnumerable<ProjectItem> Children { get; }
        bool IsEmpty { get; }
        string Name { get; }
        string FullPath { get; }
        bool IsRoot { get; }
        bool IsVisible { get; }
        void InvalidateState();
        void ReloadSecretItem(SecretItem secretItem);
    }
}
