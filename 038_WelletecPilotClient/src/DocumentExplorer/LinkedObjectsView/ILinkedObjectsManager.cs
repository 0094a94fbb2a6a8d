/*
 * Linked objects manager: an attachments manager with an added paste command.
 */
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using System.Windows.Input;

namespace Welletec.Pilot.Client.DocumentExplorer.LinkedObjectsView
{
    interface ILinkedObjectsManager: IAttachmentsManager
    {
        ICommand PasteAttachmentsCommand { get; }
    }
}
