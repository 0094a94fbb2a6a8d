/*
 * Panorama image format, written to JSON by name through StringEnumConverter; its values start at
 * 1.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Welletec.Pilot.BimUtils.Panorama
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PanoramaImageFormat
    {
        //Формат JPEG
        Jpeg = 1,

        //Формат PNG
        Png = 2,
    }
}
