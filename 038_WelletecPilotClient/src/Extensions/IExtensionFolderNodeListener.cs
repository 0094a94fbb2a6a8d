/*
 * Receives extension ids as they appear, disappear or change beneath a folder.
 */
using System;

namespace Welletec.Pilot.Client.Extensions
{
    internal interface IExtensionFolderNodeListener
    {
        void OnAdded(Guid id);
        void OnRemoved(Guid id);
        void OnUpdated(Guid id);
    }
}
