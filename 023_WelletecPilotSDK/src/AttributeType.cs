namespace Welletec.Pilot.SDK
{
    public enum AttributeType
    {
        Integer,
        Double,
        DateTime,
        String,
        Decimal,
        Numerator,
        UserState,
        OrgUnit,
        ElementBook,
        Card,
        // Named by the plug-in host (076): the core members its by-name maps carry.
        Array,
        Inherited,
        Boolean,
        ByteArray,
        Int64,
        Json,
        mat_file,
        mat_time,
        mat_userText,
        attFile,
        attachedFile,
        ObjectsReferences,
        StringReferenceValue
    }
}
