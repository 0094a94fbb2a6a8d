/*
 * Names the two kinds of navigation target: an object or a project file.
 */
namespace Welletec.Pilot.Client.Controls.Tools
{
    using System;
    using ClientCore;

    public enum NavigationTarget
    {
        Object,
        ProjectFile
    }
}
