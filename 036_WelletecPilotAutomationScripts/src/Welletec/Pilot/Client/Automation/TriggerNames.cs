/*
 * Holds the trigger name strings, each stored without its "On" prefix, that definitions are
 * matched against.
 */
namespace Welletec.Pilot.Client.Automation
{
    public static class TriggerNames
    {
        /// <summary>
        /// Builds a new array of all 13 names on every access, in its own order starting with
        /// ItemCreated. The fields are static and not readonly, so the array reflects whatever
        /// values they hold at the time of the read.
        /// </summary>
        public static string[] AllTriggers => new string[]
        {
            OnItemCreated,
            OnDocumentOpened,
            OnDocumentSigned,
            OnVersionChanged,
            OnAttributeChanged,
            OnStateAttributeChanged,
            OnRelationsChanged,
            OnOrgUnitAttributeChanged,
            OnDocumentSignatureRequestCreated,
            OnDocumentSignatureRequestChanged,
            OnAccessRecordChanged,
            OnMovedToRecycleBin,
            OnObjectStateChanged
        };

        public static string OnDocumentOpened = "DocumentOpened";
        public static string OnDocumentSigned = "DocumentSigned";
        public static string OnVersionChanged = "VersionChanged";
        public static string OnAttributeChanged = "AttributeChanged";
        public static string OnStateAttributeChanged = "StateAttributeChanged";
        public static string OnRelationsChanged = "RelationsChanged";
        public static string OnOrgUnitAttributeChanged = "OrgUnitAttributeChanged";
        public static string OnItemCreated = "ItemCreated";
        public static string OnDocumentSignatureRequestCreated = "DocumentSignatureRequestCreated";
        public static string OnDocumentSignatureRequestChanged = "DocumentSignatureRequestChanged";
        public static string OnAccessRecordChanged = "AccessRecordChanged";
        public static string OnMovedToRecycleBin = "MovedToRecycleBin";
        public static string OnObjectStateChanged = "ObjectStateChanged";
    }
}
