/*
 * Adds buttons with a title, name, tooltip and SVG icon bytes, either on their own or into a group
 * that SetGroup declares by Guid.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public interface INewTabPageHost
    {
        void SetGroup(string title, Guid groupId);
        void AddButton(string title, string name, string toolTip, byte[] svgIcon);
        void AddButtonToGroup(string title, string name, string toolTip, byte[] svgIcon, Guid groupId);
    }
}
