/*
 * Exposes the viewers' display options as getters only. A viewer reads rendering toggles,
 * small-object hiding with its pixel size, grid line length, point cloud budget and size, and
 * display mode, but cannot change them through this interface.
 */
namespace Welletec.Pilot.Bim.SDK
{
    /// <summary>
    /// The display settings shared by the model viewers.
    /// </summary>
    public interface IModelViewerCommonSettings
    {
        bool ShowTelemetry { get; }

        bool ShowAxes { get; }

        bool UseCameraAnimation { get; }

        bool ShowViewCube { get; }

        bool HideSmallObjects { get; }

        int SmallObjectPixelsSize { get; }

        float GridLineProjectionLength { get; }

        int CloudPointsBudgetM { get; }

        int CloudPointsSize { get; }

        ModelDisplayMode ModelDisplayMode { get; }

        bool HideEdgesWithMouseNavigation { get; }

        bool EyeDomeLighting { get; }

        bool AmbientOcclusion { get; }

        bool LightSources { get; }

        bool MultisampleAntiAliasing { get; }

        bool HideSmallObjectsWithMouseNavigation { get; }
    }
}
