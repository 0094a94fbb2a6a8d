using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Only Integer is explicit, so inserting a member renumbers all later ones.
    /// </summary>
    [ProtoContract]
    public enum MAttrType
    {
        Integer = 0,
        Double,
        DateTime,
        String,
        Decimal,
        Numerator,
        Array,
        UserState,
        OrgUnit,
        ElementBook,
        Inherited,
        Boolean,
        ByteArray,
        Int64,
        Json,
        // Named by the desktop client (038).
        mat_file,
        mat_time,
        mat_userText,
        attFile,
        attachedFile,
        ObjectsReferences,
        StringReferenceValue,
        // Named by the plug-in host (076): the SDK member its by-name map carries back.
        Card
    }
}
