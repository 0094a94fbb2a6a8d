/*
 * Contract for a folder in the projected tree. It looks up children by name and adds, removes or
 * hides ProjectItem children, with NotificationMode choosing whether each change is announced. It
 * also reports folder state such as visibility, root status and whether it was listed. It reloads
 * secret items, and both checks and performs unmounting for a set of object ids.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    public interface IFolderItem : IItem
    {
        ProjectItem GetItemByName(string name);

        string GetChildName(ProjectItem projectItem);

        void InvalidateName(ProjectItem projectItem, bool ignoreOpenedHandle);

        void AddChild(ProjectItem child, NotificationMode notificationMode);

        void RemoveChild(ProjectItem child, NotificationMode notificationMode);

        void HideChild(ProjectItem child, NotificationMode notificationMode);

        void OnChildClosed(ProjectItem projectItem);
        
        IEnumerable<ProjectItem> Children { get; }

        bool IsEmpty { get; }

        string Name { get; }

        string FullPath { get; }

        bool IsRoot { get; }

        bool IsVisible { get; }
        
        bool WasListed { get; }

        void InvalidateState(NotificationTrigger trigger);

        void ReloadSecretItem(SecretItem secretItem);

        bool CanUnmount(IEnumerable<Guid> ids);

        void Unmount(IEnumerable<Guid> ids);

        void OnListed();
    }
}
