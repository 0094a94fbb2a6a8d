namespace Welletec.Pilot.SDK.Search.Fields
{
    /// <summary>
    /// Identifier of a user state. It is matched as an identifier and sorted by the state's title.
    /// </summary>
    public class UserStateIdField : GuidField
    {
        public UserStateIdField(string fieldName)
            : base(fieldName, FieldComparerType.UserStateTitle)
        {
        }
    }
}
