/*
 * Reuses the remarks list context menu contents under a separate menu name for remark stickers.
 */
using Welletec.Pilot.BimViewer.Controls.Tools.ContextMenu;
using System.Windows;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Adapters
{
    public class RemarkStickerContextMenuDirector : RemarksListContextMenuDirector
    {
        public override string MenuName => "AUIDRemarkStickerContextMenu";
    }
}
