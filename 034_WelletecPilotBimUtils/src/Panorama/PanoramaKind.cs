using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Welletec.Pilot.BimUtils.Panorama
{
    /// <summary>
    /// Тип панорамы в соответствии с представлением влияния глубины изображения на его отображение
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PanoramaKind
    {
        /// <summary>
        /// Панорама, для которой смещение в плоскости изображения не влияет на его отображение, искажений разлиновки нет
        /// </summary>
        Spherical = 1,

        /// <summary>
        /// Панорама, для которой вносятся искажения в отображаемую разлиновку
        /// </summary>
        Cylindrical = 2,

        /// <summary>
        /// Панорама, в которой присутствуют разлиновки фотографий, отображающихся с искажением, свойтвенным перспективной системе координат
        /// </summary>
        Perspective = 3,

        /// <summary>
        /// Панорама, на которой нанесены обозначения элементов моделей для упрощения выбора нужной точки
        /// </summary>
        VisualReference = 4,
    }
}
