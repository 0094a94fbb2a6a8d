/*
 * Lists the modes and hosts a renderer can be set up for. Empty is the first member, so it is the
 * value of any unset field of this type.
 */
namespace Welletec.Pilot.XpsRender
{
    public enum XpsRenderType
    { 
        Empty,
        PilotIceViewer,
        PilotIceEditMode,
        PilotIceCreateMode,
        PresentationMode,
        PilotPdf,
        LoodsmanPlm,
        LoodsmanPgs,
        XpsPrintPreview,
        FullscreenPilotView,
        DraftSearchPreview,
        SdkViewer,
        SdkPresentationMode,
        XpsViewerBuiltInViaSdk,
        // Named by the desktop client (038).
        Default,
        History,
        Preview,
        PrintDocument
    }
}
