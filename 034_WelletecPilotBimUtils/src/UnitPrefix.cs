/*
 * SI unit prefixes stored as Int16, from none at 0, then exa down to atto at 16, in descending
 * magnitude.
 */
using System;

namespace Welletec.Pilot.BimUtils
{
    public enum UnitPrefix : Int16
    {
        ENUM_NONE,
        ENUM_EXA,
        ENUM_PETA,
        ENUM_TERA,
        ENUM_GIGA,
        ENUM_MEGA,
        ENUM_KILO,
        ENUM_HECTO,
        ENUM_DECA,
        ENUM_DECI,
        ENUM_CENTI,
        ENUM_MILLI,
        ENUM_MICRO,
        ENUM_NANO,
        ENUM_PICO,
        ENUM_FEMTO,
        ENUM_ATTO
    }
}
