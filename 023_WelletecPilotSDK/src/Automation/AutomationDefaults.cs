/*
 * Names the keys under which activity settings are stored in Params, along with a few other fixed
 * strings. The shown code reads sourceTypes, target, relationType and relationFilterByChangeKind
 * through AutomationActivity's properties, and reads targetTypes when filtering related objects.
 * Params uses the default case-sensitive comparer, so each stored key must match these values
 * exactly.
 */
namespace Welletec.Pilot.SDK.Automation
{
    public class AutomationDefaults
    {
        /// <summary>
        /// This is the only const here. Its text is copied into the assemblies that use it at
        /// compile time, so changing it means rebuilding them; the static readonly fields are read
        /// at run time.
        /// </summary>
        public const string ACTIVITY_PARAMETER_NAME = "activity";
        /// <summary>
        /// A type name held as plain text, so renaming that type in code leaves this value
        /// unchanged.
        /// </summary>
        public static readonly string ActivityAdapterClassName = "AutomationActivityAdapter";

        public static readonly string TriggerType = "triggerType";
        /// <summary>
        /// Read as a list of strings; an absent or non-generic value becomes an empty list plus an
        /// error entry.
        /// </summary>
        public static readonly string SourceTypes = "sourceTypes";
        /// <summary>
        /// Parsed case-insensitively into ObjectRelationType?. A null result makes relation
        /// selection accept every type.
        /// </summary>
        public static readonly string RelationType = "relationType";
        /// <summary>
        /// A non-null value sends relation targets down the added/removed-change path instead of
        /// the source's current relations.
        /// </summary>
        public static readonly string RelationFilterByChangeKind = "relationFilterByChangeKind";
        /// <summary>
        /// A value that parses to TargetType.Relations switches selection from the source object to
        /// its related objects.
        /// </summary>
        public static readonly string Target = "target";
        public static readonly string AccessLevel = "accessLevel";
        public static readonly string Inheritable = "inheritable";
        public static readonly string AccessLevelFilter = "accessLevelFilter";
        public static readonly string InheritableFilter = "inheritableFilter";
        public static readonly string OrgUnitAttributeNames = "orgUnitAttributeNames";
        public static readonly string OrgUnitKinds = "orgUnitKinds";
        public static readonly string SigningRoleAttributeName = "signingRoleAttributeName";
        public static readonly string InheritableOnly = "inheritableOnly";
        public static readonly string AttributeName = "attributeName";
        public static readonly string AttributeNames = "attributeNames";
        public static readonly string TargetAttributeName = "targetAttributeName";
        public static readonly string StateToOrgUnitConfig = "stateToOrgUnitConfig";
        public static readonly string OldStates = "oldStates";
        public static readonly string NewState = "newState";
        public static readonly string FromStateName = "fromStateName";
        public static readonly string ToStateName = "toStateName";
        public static readonly string StatesFrom = "statesFrom";
        public static readonly string StatesTo = "statesTo";
        public static readonly string IsVirtual = "isVirtual";
        public static readonly string TypesForSignatureRequestData = "typesForSignatureRequestData";
        /// <summary>
        /// Related objects' type names are matched against this list exactly with List.Contains; an
        /// empty list disables the filter.
        /// </summary>
        public static readonly string TargetTypes = "targetTypes";
        public static readonly string AttributeValue = "attributeValue";
        public static readonly string OffsetAttributeName = "offsetAttributeName";
        public static readonly string InitialStateNames = "initialStateNames";
        public static readonly string OldOrgUnitKind = "oldOrgUnitKind";
        public static readonly string NewOrgUnitKind = "newOrgUnitKind";
        public static readonly string OrgUnitAttributeValue = "orgUnitAttributeValue";
        public static readonly string SourceAttributeName = "sourceAttributeName";
        public static readonly string DepartmentAttributeName = "departmentAttributeName";
        public static readonly string Subscribers = "subscribers";
        public static readonly string Message = "message";
        public static readonly string NotificationName = "notificationName";
        public static readonly string ItemChangeKind = "itemChangeKind";
        public static readonly string IgnoreList = "ignoreList";
        public static readonly string ChangeListKind = "changeListKind";
        public static readonly string CompletionStateConfig = "completionStateConfig";
        public static readonly string Recipients = "recipients";
        
        /// <summary>
        /// The keys from here down are names only. Any values stored under them, including the one
        /// under password, live in the activity's Params.
        /// </summary>
        public static readonly string Host = "host";
        public static readonly string Port = "port";
        public static readonly string UseDefaultCredentials = "useDefaultCredentials";
        public static readonly string UserName = "userName";
        public static readonly string Password = "password";
        public static readonly string Domain = "domain";
        public static readonly string EnableSsl = "enableSsl";
        public static readonly string FromEmail = "fromEmail";
        public static readonly string FromDisplayName = "fromDisplayName";
        public static readonly string Subject = "subject";
        public static readonly string Body = "body";
        public static readonly string IsBodyHtml = "isBodyHtml";
        public static readonly string NewVersionConfirmationNeeded = "newVersionConfirmationNeeded";
        public static readonly string FileBodyChangeOnly = "fileBodyChangeOnly";
        public static readonly string IsVersionActualized = "isVersionActualized";
        public static readonly string FileExtensions = "fileExtensions";
        public static readonly string ForbidAllSignedCopy = "forbidAllSignedCopy";
        public static readonly string IgnoreIfAllInStates = "ignoreIfAllInStates";
        public static readonly string Templates = "templates";
        public static readonly string Separator = "separator";
        public static readonly string ItemFormat = "itemFormat";
        public static readonly string CheckCertificateRevocation = "checkCertificateRevocation";
        public static readonly string CopyIgnoringTaskState = "copyIgnoringTaskState";
        public static readonly string ObjectStatesFrom = "objectStatesFrom";
        public static readonly string ObjectStatesTo = "objectStatesTo";
    }
}
