using System;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Содержит константы используемые подключаемыми модулями для доступа к параметрам штампов
    /// </summary>
    public class FacsimileConstants
    {
        /// <summary>
        /// Ключ к штампу.
        /// </summary>
        public const string FACSIMILE = "PILOT_FACSIMILE_";
        /// <summary>
        /// Ключ к картинке штампа.
        /// </summary>
        public const string FACSIMILE_IMAGE = "PILOT_IMAGE_FACSIMILE_";

        /// <summary>
        /// Default facsimile revision
        /// </summary>
        public static string Version = "1";
    }
}
