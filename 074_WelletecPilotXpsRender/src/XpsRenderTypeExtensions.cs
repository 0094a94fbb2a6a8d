/*
 * Extension predicates that sort XpsRenderType values into groups. Each is a plain comparison
 * against fixed members, so a value belongs to a group only if it is listed there.
 */
namespace Welletec.Pilot.XpsRender
{
    public static class XpsRenderTypeExtensions
    {
        public static bool IsCreateOrEdit(this XpsRenderType renderType)
        {
            return renderType == XpsRenderType.PilotIceCreateMode || renderType == XpsRenderType.PilotIceEditMode;
        }

        public static bool CanExtendContextMenu(this XpsRenderType renderType)
        {
            // Only the five listed types return true; any other value falls to default and returns
            // false.
            switch (renderType)
            {
                case XpsRenderType.PilotIceViewer:
                case XpsRenderType.FullscreenPilotView:
                case XpsRenderType.SdkViewer:
                case XpsRenderType.XpsViewerBuiltInViaSdk:
                case XpsRenderType.SdkPresentationMode:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsPresentationMode(this XpsRenderType renderType)
        {
            return renderType == XpsRenderType.PresentationMode || renderType == XpsRenderType.SdkPresentationMode;
        }

        public static bool IsViewer(this XpsRenderType renderType)
        {
            // Matches PilotPdf and SdkViewer only; PilotIceViewer is not included here, although
            // CanExtendContextMenu lists it.
            return renderType == XpsRenderType.PilotPdf || renderType == XpsRenderType.SdkViewer;
        }

        public static bool IsLoodsman(this XpsRenderType renderType)
        {
            return renderType == XpsRenderType.LoodsmanPgs || renderType == XpsRenderType.LoodsmanPlm;
        }
    }
}
