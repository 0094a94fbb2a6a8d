namespace Welletec.Pilot.Converter
{
    /// <summary>
    /// What a list-backed PDM attribute becomes in Pilot: a list of values or a reference to objects
    /// of a type.
    /// </summary>
    internal enum ReferenceBookKind
    {
        Enum,
        Object
    }

    /// <summary>
    /// How Pilot edits a reference book attribute: a drop-down list or a selection dialog.
    /// </summary>
    internal enum ReferenceBookAttrEditorType
    {
        ComboBox,
        Dialog
    }
}
