using Welletec.Pilot.Bim.SDK;

namespace Welletec.Pilot.BimViewer.SDK
{
    /// <summary>
    /// Common viewer display options. Settable values are only set in the constructor, so the
    /// caller must give all sixteen in order.
    /// </summary>
    class ModelViewerCommonSettings : IModelViewerCommonSettings
    {
        /// <summary>
        /// Arguments map one-to-one to properties of the same meaning. Bools of the same type
        /// swapped in position are not caught by the compiler.
        /// </summary>
        internal ModelViewerCommonSettings(bool showTelemetry, bool showAxes, bool useCameraAnimation, bool showViewCube, bool hideSmallObjects,
            int smallObjectsPixelSize, float gridLineProjectionLength, int cloudPointsBudgetM, int cloudPointsSize, ModelDisplayMode displayMode,
            bool hideEdgesWithMouseNavigation, bool eyeDomeLighting, bool ambientOcclusion, bool lightSources, bool multisampleAntiAliasing, bool hideSmallObjectsWithMouseNavigation)
        {
            ShowTelemetry = showTelemetry;
            ShowAxes = showAxes;
            UseCameraAnimation = useCameraAnimation;
            ShowViewCube = showViewCube;
            HideSmallObjects = hideSmallObjects;
            SmallObjectPixelsSize = smallObjectsPixelSize;
            GridLineProjectionLength = gridLineProjectionLength;
            CloudPointsBudgetM = cloudPointsBudgetM;
            CloudPointsSize = cloudPointsSize;
            ModelDisplayMode = displayMode;
            HideEdgesWithMouseNavigation = hideEdgesWithMouseNavigation;
            EyeDomeLighting = eyeDomeLighting;
            AmbientOcclusion = ambientOcclusion;
            LightSources = lightSources;
            MultisampleAntiAliasing = multisampleAntiAliasing;
            HideSmallObjectsWithMouseNavigation = hideSmallObjectsWithMouseNavigation;
        }

        /// <summary>
        /// Включить или выключить телеметрию
        /// </summary>
        public bool ShowTelemetry { get; set; }

        /// <summary>
        /// Включить или выключить оси
        /// </summary>
        public bool ShowAxes { get; set; }

        /// <summary>
        /// Включить или выключить анимацию перемещения камеры
        /// </summary>
        public bool UseCameraAnimation { get; set; }

        /// <summary>
        /// Включить или выключить навигационный куб
        /// </summary>
        public bool ShowViewCube { get; set; }

        /// <summary>
        /// Будет истина в том случае если включен режим оптимизации мелких объектов
        /// </summary>
        public bool HideSmallObjects { get; set; }

        /// <summary>
        /// Задает пороговое значение в пикселях для определения размера объекта
        /// </summary>
        public int SmallObjectPixelsSize { get; set; }

        /// <summary>
        /// Задает длину проекционной линии по осям
        /// </summary>
        public float GridLineProjectionLength { get; set; }

        /// <summary>
        /// Максимальное количество точек, отрисовываемое единовременно
        /// </summary>
        public int CloudPointsBudgetM { get; set; }

        /// <summary>
        /// Размер точки облака точек
        /// </summary>
        public int CloudPointsSize { get; set; }

        /// <summary>
        /// Режим отображения
        /// </summary>
        public ModelDisplayMode ModelDisplayMode { get; set; }

        /// <summary>
        /// Будет истина, если при навигации отключено отображение всех границ графических примитивов.
        /// </summary>
        public bool HideEdgesWithMouseNavigation { get; set; }

        /// <summary>
        /// Если истина - включена контурная подсветка
        /// </summary>
        public bool EyeDomeLighting { get; set; }

        /// <summary>
        /// Если истина - включено воздействие внешней среды
        /// </summary>
        public bool AmbientOcclusion { get; set; }

        /// <summary>
        /// Если истина - включены точечные источники света
        /// </summary>
        public bool LightSources { get; set; }

        /// <summary>
        /// Если истина - включено сглаживание
        /// </summary>
        public bool MultisampleAntiAliasing { get; set; }

        /// <summary>
        /// Если истина - при навигации мелкие объекты скрываются
        /// </summary>
        public bool HideSmallObjectsWithMouseNavigation { get; set; }
    }
}
