/*
 * Contract for an action offered on virtual-drive items. It reports a Guid and a name, supplies a
 * caption and icon, decides enabled and visible state, and executes either on file paths or on
 * repository objects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    [SuppressMessage("ReSharper", "UnusedMemberInSuper.Global")]
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public interface IPilotStorageCommand
    {
        Guid CommandId { get; }
        
        string CommandName { get; }

        /// <summary>
        /// May return null; several commands supply no icon.
        /// </summary>
        byte[] GetIcon16X16(IEnumerable<PathInfo> paths);

        string GetCaption(IEnumerable<PathInfo> paths);

        bool IsEnabled(IEnumerable<PathInfo> paths);
        bool IsEnabled(IEnumerable<Welletec.Pilot.ProjectionsRepository.IObject> objects);

        bool IsVisible(IEnumerable<PathInfo> paths);
        
        bool IsVisible(IEnumerable<Welletec.Pilot.ProjectionsRepository.IObject> objects);

        /// <summary>
        /// Выполнение команды
        /// </summary>
        /// <returns>Возможность возвращения данных, полученных от Пайпа</returns>
        byte[] Invoke(IEnumerable<string> paths, string extraArgs);

        /// <summary>
        /// Object-based counterpart of Invoke; implementations that handle only paths throw
        /// NotSupportedException here.
        /// </summary>
        byte[] Invoke(IEnumerable<ProjectionsRepository.IObject> objects, string extraArgs);

    }
}
