/*
 * Bit flags, so several statuses combine with bitwise OR; NoGeometry is another name for
 * NO_REPRESENTATION.
 */
using System;

namespace Welletec.Pilot.BimUtils
{
    [Flags]
    public enum IfcRepresentationStatus
    {
        /// <summary>
        /// SUCCESS is zero, so HasFlag(SUCCESS) is always true; test success with equality instead.
        /// </summary>
        SUCCESS = 0,

        // Предупреждения
        NO_REPRESENTATION = 1 << 0,
        IGNORED_IFC_TYPE = 1 << 1,

        // Ошибки
        IFC_PARSING_ERROR = 1 << 2,
        SOLID_CREATION_ERROR = 1 << 3,
        TESSELATING_ERROR = 1 << 4,
        C3D_EXEPTION = 1 << 5,
        UNCLOSED_SOLID = 1 << 6,

        NoGeometry = NO_REPRESENTATION,
    }
}
