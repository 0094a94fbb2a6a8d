namespace Welletec.Pilot.SDK
{
    public enum ObjectRelationType
    {
        SimpleLink,
        RelationBasic,
        References,
        Assignment,
        ModelPartParentModelPart,
        BimCoordinationModelBaseModel
    }
}
