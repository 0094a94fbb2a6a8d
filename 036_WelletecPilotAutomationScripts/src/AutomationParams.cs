/*
 * Central table of the string keys under which trigger and activity parameters are stored and
 * looked up. It also holds the adapter class name used for activities. Changing a value changes
 * which key is read or written, for example the ItemChangeKind lookup in
 * RelationsChangedAutomationTrigger.
 */
namespace Welletec.Pilot.AutomationScripts
{
    public static class AutomationParams
    {
        /// <summary>
        /// ACTIVITY_PARAMETER_NAME is a const, so its value is copied into the assemblies that use
        /// it when they compile. Changing it requires recompiling them. The static readonly fields
        /// below are read at run time instead.
        /// </summary>
        public const string ACTIVITY_PARAMETER_NAME = "activity";

        public static readonly string ActivityAdapterClassName = "AutomationActivityAdapter";
        
        #region TriggerParams

        /// <summary>
        /// Keys for trigger type, source types, relation settings and target. SourceTypes is also
        /// the label in the source-type compliance log from AutomationTriggerBase.
        /// </summary>
        public static readonly string TriggerType = "triggerType";
        public static readonly string SourceTypes = "sourceTypes";
        public static readonly string RelationType = "relationType";
        public static readonly string RelationFilterByChangeKind = "relationFilterByChangeKind";
        public static readonly string Target = "target";

        /// <summary>
        /// Access-level keys. The *Filter variants are separate keys from the plain values, so both
        /// can appear in one parameter set.
        /// </summary>
        public static readonly string AccessLevel = "accessLevel";
        public static readonly string Inheritable = "inheritable";

        public static readonly string AccessLevelFilter = "accessLevelFilter";
        public static readonly string InheritableFilter = "inheritableFilter";

        /// <summary>
        /// Keys for org-unit attribute names and kinds, and the signing-role attribute name.
        /// </summary>
        public static readonly string OrgUnitAttributeNames = "orgUnitAttributeNames";
        public static readonly string OrgUnitKinds = "orgUnitKinds";
        public static readonly string SigningRoleAttributeName = "signingRoleAttributeName";

        /// <summary>
        /// Attribute-related keys. AttributeNames has the same name as the definition property
        /// checked by AttributeChangedAutomationTrigger.
        /// </summary>
        public static readonly string AttributeName = "attributeName";
        public static readonly string InheritableOnly = "inheritableOnly";
        public static readonly string AttributeNames = "attributeNames";
        public static readonly string TargetAttributeName = "targetAttributeName";
        public static readonly string StateToOrgUnitConfig = "stateToOrgUnitConfig";

        /// <summary>
        /// OldStates and NewState are distinct keys from the FromStateName/ToStateName and
        /// StatesFrom/StatesTo pairs below. Keep them apart when adding parameters.
        /// </summary>
        public static readonly string OldStates = "oldStates";
        public static readonly string NewState = "newState";

        public static readonly string FromStateName = "fromStateName";
        public static readonly string ToStateName = "toStateName";

        /// <summary>
        /// StatesFrom and StatesTo have the same names as the definition lists checked by
        /// StateChangedAutomationTrigger.
        /// </summary>
        public static readonly string StatesFrom = "statesFrom";
        public static readonly string StatesTo = "statesTo";
        public static readonly string IsVirtual = "isVirtual";
        public static readonly string TypesForSignatureRequestData = "typesForSignatureRequestData";
        public static readonly string TargetTypes = "targetTypes";

        public static readonly string AttributeValue = "attributeValue";
        public static readonly string OffsetAttributeName = "offsetAttributeName";
        public static readonly string InitialStateNames = "initialStateNames";

        /// <summary>
        /// OldOrgUnitKind and NewOrgUnitKind have the same names as the definition properties
        /// compared in OrgUnitChangedAutomationTrigger.
        /// </summary>
        public static readonly string OldOrgUnitKind = "oldOrgUnitKind";
        public static readonly string NewOrgUnitKind = "newOrgUnitKind";
        public static readonly string OrgUnitAttributeValue = "orgUnitAttributeValue";

        public static readonly string SourceAttributeName = "sourceAttributeName";
        public static readonly string DepartmentAttributeName = "departmentAttributeName";
        public static readonly string Subscribers = "subscribers";
        public static readonly string IgnoreList = "ignoreList";

        public static readonly string Message = "message";
        public static readonly string NotificationName = "notificationName";
        public static readonly string Templates = "templates";
        public static readonly string Separator = "separator";
        public static readonly string ItemFormat = "itemFormat";
        /// <summary>
        /// RelationsChangedAutomationTrigger reads this key directly through GetValue as a nullable
        /// ItemChangeKind.
        /// </summary>
        public static readonly string ItemChangeKind = "itemChangeKind";
        public static readonly string ChangeListKind = "changeListKind";
        public static readonly string CompletionStateConfig = "completionStateConfig";
        public static readonly string Recipients = "recipients";

        /// <summary>
        /// Connection keys for host, port, credentials, domain and SSL flag. Only the key names are
        /// defined here, not any values.
        /// </summary>
        public static readonly string Host = "host";
        public static readonly string Port = "port";
        public static readonly string UseDefaultCredentials = "useDefaultCredentials";
        public static readonly string UserName = "userName";
        public static readonly string Password = "password";
        public static readonly string Domain = "domain";
        public static readonly string EnableSsl = "enableSsl";

        /// <summary>
        /// Keys for the sender, subject and body of an outgoing message.
        /// </summary>
        public static readonly string FromEmail = "fromEmail";
        public static readonly string FromDisplayName = "fromDisplayName";
        public static readonly string Subject = "subject";
        public static readonly string IsBodyHtml = "isBodyHtml";
        public static readonly string Body = "body";

        public static readonly string NewVersionConfirmationNeeded = "newVersionConfirmationNeeded";

        /// <summary>
        /// FileBodyChangeOnly, IsVersionActualized and FileExtensions have the same names as the
        /// definition properties checked by VersionChangedAutomationTrigger.
        /// </summary>
        public static readonly string FileBodyChangeOnly = "fileBodyChangeOnly";
        public static readonly string IsVersionActualized = "isVersionActualized";
        public static readonly string FileExtensions = "fileExtensions";
        public static readonly string ForbidAllSignedCopy = "forbidAllSignedCopy";

        public static readonly string IgnoreIfAllInStates = "ignoreIfAllInStates";
        public static readonly string CheckCertificateRevocation = "checkCertificateRevocation";
        public static readonly string CopyIgnoringTaskState = "copyIgnoringTaskState";
        
        /// <summary>
        /// ObjectStatesFrom and ObjectStatesTo have the same names as the lists checked by
        /// ObjectStateChangedAutomationTrigger.
        /// </summary>
        public static readonly string ObjectStatesFrom = "objectStatesFrom";
        public static readonly string ObjectStatesTo = "objectStatesTo";

        #endregion
    }
}
