/*
 * A storage command identified by Guid and name. Its icon and caption are computed from PathInfo
 * values, while enabled and visible state can be computed from PathInfo or from IObject instances.
 * It runs over path strings or objects and returns bytes.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.ClientCore.PilotStorage
{
    public interface IPilotStorageCommand
    {
        Guid CommandId { get; }
        string CommandName { get; }
        byte[] GetIcon16X16(IEnumerable<PathInfo> paths);
        string GetCaption(IEnumerable<PathInfo> paths);
        bool IsEnabled(IEnumerable<PathInfo> paths);
        bool IsEnabled(IEnumerable<IObject> objects);
        bool IsVisible(IEnumerable<PathInfo> paths);
        bool IsVisible(IEnumerable<IObject> objects);
        /// <summary>
        /// Invoke takes plain path strings, while the query methods above take PathInfo values.
        /// </summary>
        byte[] Invoke(IEnumerable<string> paths, string extraArgs);
        byte[] Invoke(IEnumerable<IObject> objects, string extraArgs);
    }
}
