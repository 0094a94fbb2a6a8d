/*
 * Declares the operations a plugin can call on the main application. They cover moving files
 * between versions and local paths, searching and querying objects with IPluginDataSet results,
 * creating and editing objects, versions, links and attribute values, check-out sessions, user
 * sets and reports. Many members take an int idCheckOut as their first argument. CheckOut returns
 * an int, and CheckIn and CancelCheckOut each take one, so a caller that edits under a check-out
 * obtains that number first and finishes with one of those two calls.
 */
namespace Welletec.AppPlugin
{
    using System;

    public interface IAppMain
    {
        /// <summary>
        /// The Client_ file methods identify a file by idCheckout, idVersion and fileName; the
        /// create and update variants also take a targetFile string, while the delete variant does
        /// not.
        /// </summary>
        void Client_CreateFile(string targetFile, int idCheckout, int idVersion, string fileName);
        void Client_DeleteFile(int idCheckout, int idVersion, string fileName);
        void Client_UpdateFile(string targetFile, int idCheckout, int idVersion, string fileName);
        string Client_GetFilePath(int idVersion, string stFileName);
        /// <summary>
        /// Client_GetFile identifies the version by type, product and version strings, while
        /// Client_GetFileById takes an int idVersion instead. Both carry size and CRC as ints, two
        /// DateTime stamps and a revertLocalChanges flag, and both return a string.
        /// </summary>
        string Client_GetFile(int idCheckout, string stTypeObj, string stProduct, string stVersion, string stFileName, string stLocalName, int inSize, int inCRC, System.DateTime dtCreate, System.DateTime dtModify, Boolean revertLocalChanges);
        string Client_GetFileById(int idCheckout, int idVersion, string stFileName, string stLocalName, int inSize, int inCRC, System.DateTime dtCreate, System.DateTime dtModify, Boolean revertLocalChanges);

        IPluginDataSet CheckUniqueName(String stTypeName, String stProductName);
        /// <summary>
        /// ExistsObject takes the type, product and version strings and also an int inIdVersion in
        /// one signature, as do GetInfoAboutVersion, GetLinkedObjectsEx and GetTree.
        /// </summary>
        int ExistsObject(int idCheckOut, String stTypeName, String stProductName, String stVersionNumber, int inIdVersion);
        IPluginDataSet FindObjects(int idCheckOut, String stTypeName, String stProductName, String stVersionNumber, String stStateName, String stAttrCondition, String stProjects, String stLinkType);
        /// <summary>
        /// The search condition is passed as XML text in the stSearchXml string rather than as a
        /// typed object.
        /// </summary>
        IPluginDataSet FindObjectsInContext2(int idCheckOut, String stContext, string stSearchXml, int inParams);

        IPluginDataSet GetAllLinkedObjects(int idCheckOut, String ids, int inParams);
        IPluginDataSet GetAttributeList();
        IPluginDataSet GetAttributesValues2(String stIds, String stAttrIds);
        IPluginDataSet GetAttrImageValueById(int idCheckOut, int inIdVersion, String stAttrName, int inIdLink);
        IPluginDataSet GetInfoAboutAttribute(String stAttrName, int inMode);
        IPluginDataSet GetInfoAboutCard(String stCardName, int inMode);
        IPluginDataSet GetInfoAboutCurrentBase(int inMode);
        IPluginDataSet GetInfoAboutCurrentUser();
        IPluginDataSet GetInfoAboutLink(int idCheckOut, int inIdLink, int inMode);
        IPluginDataSet GetInfoAboutType(String stTypeName, int inMode);
        IPluginDataSet GetInfoAboutUserSet(String stUserSet, String stDbName, int inMode);
        IPluginDataSet GetInfoAboutVersion(int idCheckOut, String stTypeName, String stProductName, String stVersionNumber, int inIdVersion, int inMode);
        IPluginDataSet GetInfoAboutVersionsFiles(int idCheckOut, String stIds);
        IPluginDataSet GetInfoAboutVersionsPrivileges(String stIds);
        IPluginDataSet GetLinkAttrForTypes(String stParentType, String stChildType, String stLinkType);
        IPluginDataSet GetLinkAttributes(int idCheckOut, int inIdLink);
        IPluginDataSet GetLinkedFast(int idCheckOut, int inIdVersion, String stLinkType, Boolean boInverse);
        IPluginDataSet GetLinkedFast2(int idCheckOut, int inIdVersion, String stLinkType, Boolean boInverse);
        IPluginDataSet GetLinkedObjects2(int idCheckOut, int inIdVersion, String stLinkType, Boolean boInverse, Boolean boFullLink, Boolean boGroupByProduct);
        IPluginDataSet GetLinkedObjectsAndFiles(int idCheckOut, String stTypeName, String stProductName, String stVersionNumber, String stLinkType, Boolean boFullLink, Boolean boViewOnlyDocuments);
        IPluginDataSet GetLinkedObjectsEx(int idCheckOut, String stTypeName, String stProductName, String stVersionNumber, int inIdVersion, String stLinkType, Boolean boInverse, Boolean boFullLink, Boolean boGroupByProduct);
        IPluginDataSet GetLinks(int idCheckOut, int inIdVersion1, int inIdVersion2);
        IPluginDataSet GetLObjs(int idCheckOut, int inIdVersion, Boolean boInverse);
        IPluginDataSet GetLockedObjects(int idCheckOut, int inParams);
        IPluginDataSet GetPrivilegesForObjects(int idCheckOut, String stIds, int mode);
        IPluginDataSet GetProjectList2(int idCheckOut, int inParams);
        IPluginDataSet GetProjectListEx(int idCheckOut, Boolean boWithAttrs);
        IPluginDataSet GetPropObjects2(int idCheckOut, String stObjects, int inParams);
        IPluginDataSet GetPropObjects3(int idCheckOut, String ids, String stAttrIds);
        IPluginDataSet GetStateList();
        IPluginDataSet GetTree(int idCheckOut, String stTypeName, String stProductName, String stVersionNumber, int inIdVersion, String stLinkType, Boolean boWithAttrs);
        IPluginDataSet GetTree2(int idCheckOut, int inIdVersion, String stLinkType, int inParams);
        IPluginDataSet GetTypeList();
        IPluginDataSet GetUserGroupList();
        IPluginDataSet GetUserList();
        IPluginDataSet GetVersionList(int idCheckOut, String stTypeName, String stProductName);
        IPluginDataSet GetVersionList2(int idCheckOut, int inIdType, String stProductName);
        /// <summary>
        /// InsertObject names the parent and the child each by a type, product and version string
        /// triple, plus a link type and a state. UpLink below takes the same two triples and adds
        /// an int inIdLink and a boDel flag.
        /// </summary>
        int InsertObject(int idCheckOut, String stParentType, String stParentProduct, String stParentVersion, String stChildType, String stChildProduct, String stChildVersion, String stLinkType, String stState, Boolean boKeyInsert);
        Boolean IsProject(String stTypeName, String stProductName, Boolean boIsProject);
        /// <summary>
        /// KillVersionById takes a single int id and returns void, while KillVersions takes all ids
        /// in one stIds string and returns an IPluginDataSet.
        /// </summary>
        void KillVersionById(int idCheckOut, int inIdVersion);
        IPluginDataSet KillVersions(int idCheckOut, String stIds, int inParams);
        int NewObject(int idCheckOut, String stTypeName, String stStateName, String stProductName, int inProject);
        void NewUserSet(String stUserSet, String stDbName, String stParentUserSet);
        IPluginDataSet OpenUserSet2(String stUserSet, int inParams);
        void UpdateStateOnObjectById(int idCheckOut, int inIdVersion, String stStateName);
        void UpFindPattern(String stFindPattern, String stUserSet, String stDBName, String stTypePattern, String stProductPattern, String stVersionPattern, String stStatePattern, String stAttrCondition, String stProjectPattern, int idPattern, Boolean boActive, Boolean boDel);
        void UpGrantOnVersion(int idCheckOut, String stTypeName, String stProductName, String stVersionNumber, String stOrgUnitName, int inPriveleges, DateTime dtFinishTime, Boolean boDel);
        int UpLink(int idCheckOut, String stParentType, String stParentProduct, String stParentVersion, String stChildType, String stChildProduct, String stChildVersion, int inIdLink, String stIdUnit, Boolean boDel, String stLinkType);
        int UpObject(int idCheckOut, String stTypeName, String stProductName, String stNewProductName);

        int CheckOut(String stTypeName, String stProductName, String stVersionNumber, int inMode);
        void CheckIn(int idCheckOut);
        void CancelCheckOut(int idCheckOut);

        /// <summary>
        /// The four UpAttrValue overloads differ only in the type of vaAttrValue (int, String,
        /// DateTime, Double), and C# picks one at compile time from the argument's static type. A
        /// short or byte goes to the int overload, a long or float converts only to Double, and a
        /// null literal matches only String. A decimal argument matches none and does not compile.
        /// The UpAttrValueById and UpLinkAttrValue groups below follow the same rule.
        /// </summary>
        void UpAttrValue(int idCheckOut, String stTypeName, String stProductName, String stVersionNumber, String stAttrName, int vaAttrValue, String stIdUnit, Boolean boDel);
        void UpAttrValue(int idCheckOut, String stTypeName, String stProductName, String stVersionNumber, String stAttrName, String vaAttrValue, String stIdUnit, Boolean boDel);
        void UpAttrValue(int idCheckOut, String stTypeName, String stProductName, String stVersionNumber, String stAttrName, DateTime vaAttrValue, String stIdUnit, Boolean boDel);
        void UpAttrValue(int idCheckOut, String stTypeName, String stProductName, String stVersionNumber, String stAttrName, Double vaAttrValue, String stIdUnit, Boolean boDel);
        /// <summary>
        /// UpAttrValueById replaces the type, product and version strings with an int inIdVersion,
        /// and UpLinkAttrValue below addresses a link by inIdLink instead of a version.
        /// </summary>
        void UpAttrValueById(int idCheckOut, int inIdVersion, String stAttrName, int vaAttrValue, String stIdUnit, Boolean boDel);
        void UpAttrValueById(int idCheckOut, int inIdVersion, String stAttrName, String vaAttrValue, String stIdUnit, Boolean boDel);
        void UpAttrValueById(int idCheckOut, int inIdVersion, String stAttrName, DateTime vaAttrValue, String stIdUnit, Boolean boDel);
        void UpAttrValueById(int idCheckOut, int inIdVersion, String stAttrName, Double vaAttrValue, String stIdUnit, Boolean boDel);
        void UpLinkAttrValue(int idCheckOut, int inIdLink, String stAttrName, int vaAttrValue, String stIdUnit, Boolean boDel);
        void UpLinkAttrValue(int idCheckOut, int inIdLink, String stAttrName, String vaAttrValue, String stIdUnit, Boolean boDel);
        void UpLinkAttrValue(int idCheckOut, int inIdLink, String stAttrName, DateTime vaAttrValue, String stIdUnit, Boolean boDel);
        void UpLinkAttrValue(int idCheckOut, int inIdLink, String stAttrName, Double vaAttrValue, String stIdUnit, Boolean boDel);

        /// <summary>
        /// GetDBList returns a plain string, not an IPluginDataSet like the other list queries.
        /// </summary>
        string GetDBList();
        IPluginDataSet GetSignatures(int aIdCheckout, int aVersionId);
        IPluginDataSet GetAnnotations(int aIdCheckout, int aVersionId);

        void SetUserSetPattern(String userSetName, String dbName, String xmlPattern);

        // Создать новую версию
        Int32 NewVersionEx(Int32 idCheckOut, string stTypeName, string stProductName, string stVersionNumber, string stStateName, string vaFileList, int inGroup, int inParams);
    
        /// <summary>
        /// Loodsman_ExtractFile takes both the name triple and an int idVersion, plus the same
        /// size, CRC and timestamp fields as Client_GetFile. It returns void and receives a
        /// targetFile string, where Client_GetFile returns a string.
        /// </summary>
        void Loodsman_ExtractFile(int idCheckout, string typeObj, string product, string version, int idVersion, string stFileName, string stLocalName, int inSize, int inCRC, DateTime dtCreate, DateTime dtModify, string targetFile);
        void ClearTempUserDir();

        /// <summary>
        /// inGroupOperation is an int whose values this interface does not name; boDel is a
        /// separate flag.
        /// </summary>
        void UpUserSet(String stUserSet, String stDBName, String stNewUserSet, String stGroupName, int inGroupOperation, Boolean boDel);

        /// <summary>
        /// The report parameters travel as one Params string rather than typed arguments.
        /// </summary>
        IPluginDataSet GetReport(int idCheckOut, string reportName, string Params);
    }
}
