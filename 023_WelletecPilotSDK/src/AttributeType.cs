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
        Card
    }
}
