/*
 * Contract for a folder in the virtual file system. It extends IItem with child lookup, child
 * naming, adding, removing and hiding children, and unmounting. Unmounting is split into
 * CanUnmount and Unmount over the same Guid set, so callers can check before they act.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.PilotStorage.VirtualFileSystem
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

        /// <summary>
        /// WasListed and OnListed read and report the same listed state.
        /// </summary>
        bool WasListed { get; }

        void InvalidateState(NotificationTrigger trigger);

        void ReloadSecretItem(SecretItem secretItem);

        bool CanUnmount(IEnumerable<Guid> ids);

        void Unmount(IEnumerable<Guid> ids);

        void OnListed();
    }
}
