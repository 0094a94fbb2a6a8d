/*
 * Lists the kinds of relation that can link two objects.
 */
namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// No member has an explicit value, so each one's number is its position: inserting or
    /// reordering members changes the number of every member after it.
    /// </summary>
    public enum ObjectRelationType
    {
        SimpleLink,
        RelationBasic,
        References,
        Assignment,
        ModelPartParentModelPart,
        BimCoordinationModelBaseModel,
        // Named by the plug-in host (076): the core members its by-name maps carry.
        SourceFiles,
        TaskInitiatorAttachments,
        TaskExecutorAttachments,
        MessageAttachments,
        Custom,
        TaskAttachments,
        Publish,
        SliceExecutors,
        Layer,
        LinkedTo,
        Section,
        Child,
        File,
        Source,
        AttachedFrom,
        TaskReportTo,
        Argument,
        Main,
        Complex,
        ProjectFileVersion,
        ReferenceFrom,
        AttributeValue,
        ToTypicalAttributedFile
    }
}
