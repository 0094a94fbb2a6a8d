namespace Welletec.Pilot.DataModifier
{
    /// <summary>
    /// Type of target files for serializing to remote repository
    /// </summary>
    public enum TargetType
    {
        /// <summary>
        /// Only current object data
        /// </summary>
        Self,
        /// <summary>
        /// Object data and objects gathered by relations
        /// </summary>
        Relations,
        /// <summary>
        /// Object data and objects gathered by children
        /// </summary>
        Children
    }
}
