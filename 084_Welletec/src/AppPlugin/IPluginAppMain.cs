/*
 * Declares the PDM host's object, file, link, attribute, user-set and check-out calls as a COM
 * interface the plugin calls through. Because it is an IUnknown interface, each member, every
 * overload included, takes a vtable slot in declaration order, so adding, removing or reordering
 * members breaks calls against the host's implementation. Objects are addressed either by type,
 * product and version strings or by an int version id, often alongside a check-out id.
 */
namespace Welletec.AppPlugin
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// COM form of IAppMain as the PDM host exposes it: each call returns a success flag and gives its
    /// result through a trailing out parameter; GetLastError tells why a call failed.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPluginAppMain
    {
        /// <summary>
        /// Takes no arguments, so it cannot name the failing call; callers read it right after the
        /// false return they are handling.
        /// </summary>
        string GetLastError();
        /// <summary>
        /// These three file calls return only the flag, and each names a file by check-out id,
        /// version id and file name.
        /// </summary>
        Boolean Client_CreateFile(string targetFile, int idCheckout, int idVersion, string fileName);
        Boolean Client_DeleteFile(int idCheckout, int idVersion, string fileName);
        Boolean Client_UpdateFile(string targetFile, int idCheckout, int idVersion, string fileName);
        /// <summary>
        /// Gives the path through the out parameter; read it only when the flag is true.
        /// </summary>
        Boolean Client_GetFilePath(int idVersion, string stFileName, out string path);
        /// <summary>
        /// Names the object by type, product and version strings. It also takes the size, CRC, and
        /// create and modify times the caller has for the file, plus a revertLocalChanges flag.
        /// </summary>
        Boolean Client_GetFile(int idCheckout, string stTypeObj, string stProduct, string stVersion, string stFileName, string stLocalName, int inSize, int inCRC, DateTime dtCreate, DateTime dtModify, bool revertLocalChanges, out string path);
        /// <summary>
        /// Same as Client_GetFile, except that the object is named by version id instead of the
        /// three strings.
        /// </summary>
        Boolean Client_GetFileById(int idCheckout, int idVersion, string stFileName, string stLocalName, int inSize, int inCRC, DateTime dtCreate, DateTime dtModify, bool revertLocalChanges, out string path);
        Boolean CheckUniqueName(string stTypeName, string stProductName, out IPluginDataSet dataSet);
        /// <summary>
        /// Takes both the name triple and inIdVersion, and gives its answer as an int in res,
        /// separate from the success flag.
        /// </summary>
        Boolean ExistsObject(int idCheckOut, string stTypeName, string stProductName, string stVersionNumber, int inIdVersion, out int res);
        Boolean FindObjects(int idCheckOut, string stTypeName, string stProductName, string stVersionNumber, string stStateName, string stAttrCondition, string stProjects, string stLinkType, out IPluginDataSet dataSet);
        /// <summary>
        /// The search is passed as one XML string with an int of parameters, not as separate filter
        /// strings as in FindObjects.
        /// </summary>
        Boolean FindObjectsInContext2(int idCheckOut, string stContext, string stSearchXml, int inParams, out IPluginDataSet dataSet);
        Boolean GetAllLinkedObjects(int idCheckOut, string ids, int inParams, out IPluginDataSet dataSet);
        Boolean GetAttributeList(out IPluginDataSet dataSet);
        /// <summary>
        /// Ids and attribute ids go in as strings, so many of each fit in one call.
        /// </summary>
        Boolean GetAttributesValues2(string stIds, string stAttrIds, out IPluginDataSet dataSet);
        Boolean GetAttrImageValueById(int idCheckOut, int inIdVersion, string stAttrName, int inIdLink, out IPluginDataSet dataSet);
        Boolean GetInfoAboutAttribute(string stAttrName, int inMode, out IPluginDataSet dataSet);
        Boolean GetInfoAboutCard(string stCardName, int inMode, out IPluginDataSet dataSet);
        Boolean GetInfoAboutCurrentBase(int inMode, out IPluginDataSet dataSet);
        Boolean GetInfoAboutCurrentUser(out IPluginDataSet dataSet);
        Boolean GetInfoAboutLink(int idCheckOut, int inIdLink, int inMode, out IPluginDataSet dataSet);
        Boolean GetInfoAboutType(string stTypeName, int inMode, out IPluginDataSet dataSet);
        Boolean GetInfoAboutUserSet(string stUserSet, string stDBName, int inMode, out IPluginDataSet dataSet);
        Boolean GetInfoAboutVersion(int idCheckOut, string stTypeName, string stProductName, string stVersionNumber, int inIdVersion, int inMode, out IPluginDataSet dataSet);
        Boolean GetInfoAboutVersionsFiles(int idCheckOut, string stIds, out IPluginDataSet dataSet);
        Boolean GetInfoAboutVersionsPrivileges(string stIds, out IPluginDataSet dataSet);
        Boolean GetLinkAttrForTypes(string stParentType, string stChildType, string stLinkType, out IPluginDataSet dataSet);
        Boolean GetLinkAttributes(int idCheckOut, int inIdLink, out IPluginDataSet dataSet);
        /// <summary>
        /// GetLinkedFast and GetLinkedFast2 have identical signatures and differ only by name, each
        /// with its own slot.
        /// </summary>
        Boolean GetLinkedFast(int idCheckOut, int inIdVersion, string stLinkType, bool boInverse, out IPluginDataSet dataSet);
        Boolean GetLinkedFast2(int idCheckOut, int inIdVersion, string stLinkType, bool boInverse, out IPluginDataSet dataSet);
        Boolean GetLinkedObjects2(int idCheckOut, int inIdVersion, string stLinkType, bool boInverse, bool boFullLink, bool boGroupByProduct, out IPluginDataSet dataSet);
        Boolean GetLinkedObjectsAndFiles(int idCheckOut, string stTypeName, string stProductName, string stVersionNumber, string stLinkType, bool boFullLink, bool boViewOnlyDocuments, out IPluginDataSet dataSet);
        /// <summary>
        /// Accepts both the name triple and inIdVersion, with the same three flags
        /// GetLinkedObjects2 takes.
        /// </summary>
        Boolean GetLinkedObjectsEx(int idCheckOut, string stTypeName, string stProductName, string stVersionNumber, int inIdVersion, string stLinkType, bool boInverse, bool boFullLink, bool boGroupByProduct, out IPluginDataSet dataSet);
        Boolean GetLinks(int idCheckOut, int inIdVersion1, int inIdVersion2, out IPluginDataSet dataSet);
        Boolean GetLObjs(int idCheckOut, int inIdVersion, bool boInverse, out IPluginDataSet dataSet);
        Boolean GetLockedObjects(int idCheckOut, int inParams, out IPluginDataSet dataSet);
        Boolean GetPrivilegesForObjects(int idCheckOut, string stIds, int mode, out IPluginDataSet dataSet);
        Boolean GetProjectList2(int idCheckOut, int inParams, out IPluginDataSet dataSet);
        Boolean GetProjectListEx(int idCheckOut, bool boWithAttrs, out IPluginDataSet dataSet);
        Boolean GetPropObjects2(int idCheckOut, string stObjects, int inParams, out IPluginDataSet dataSet);
        Boolean GetPropObjects3(int idCheckOut, string Ids, string stAttrIds, out IPluginDataSet dataSet);
        Boolean GetStateList(out IPluginDataSet dataSet);
        Boolean GetTree(int idCheckOut, string stTypeName, string stProductName, string stVersionNumber, int inIdVersion, string stLinkType, bool boWithAttrs, out IPluginDataSet dataSet);
        Boolean GetTree2(int idCheckOut, int inIdVersion, string stLinkType, int inParams, out IPluginDataSet dataSet);
        Boolean GetTypeList(out IPluginDataSet dataSet);
        Boolean GetUserGroupList(out IPluginDataSet dataSet);
        Boolean GetUserList(out IPluginDataSet dataSet);
        Boolean GetVersionList(int idCheckOut, string stTypeName, string stProductName, out IPluginDataSet dataSet);
        Boolean GetVersionList2(int idCheckOut, int inIdType, string stProductName, out IPluginDataSet dataSet);
        Boolean InsertObject(int idCheckOut, string stParentType, string stParentProduct, string stParentVersion, string stChildType, string stChildProduct, string stChildVersion, string stLinkType, string stState, bool boKeyInsert, out int res);
        /// <summary>
        /// Breaks the flag-plus-out pattern: it has no out parameter, so its bool return is the
        /// only result, and it also takes a bool among its inputs.
        /// </summary>
        bool IsProject(string stTypeName, string stProductName, bool boIsProject);
        Boolean KillVersionById(int idCheckOut, int inIdVersion);
        /// <summary>
        /// KillVersionById takes one version id and returns only the flag; this call instead takes
        /// ids as a string with an int of parameters and returns a data set.
        /// </summary>
        Boolean KillVersions(int idCheckOut, string stIds, int inParams, out IPluginDataSet dataSet);
        Boolean NewObject(int idCheckOut, string stTypeName, string stStateName, string stProductName, int inProject, out int id);
        Boolean NewUserSet(string stUserSet, string stDBName, string stParentUserSet);
        Boolean OpenUserSet2(string stUserSet, int inParams, out IPluginDataSet set);
        Boolean UpdateStateOnObjectById(int idCheckOut, int inIdVersion, string stStateName);
        Boolean UpFindPattern(string stFindPattern, string stUserSet, string stDBName, string stTypePattern, string stProductPattern, string stVersionPattern, string stStatePattern, string stAttrCondition, string stProjectPattern, int idPattern, bool boActive, bool boDel);
        Boolean UpGrantOnVersion(int idCheckOut, string stTypeName, string stProductName, string stVersionNumber, string stOrgUnitName, int inPriveleges, DateTime dtFinishTime, bool boDel);
        Boolean UpLink(int idCheckOut, string stParentType, string stParentProduct, string stParentVersion, string stChildType, string stChildProduct, string stChildVersion, int inIdLink, string stIdUnit, bool boDel, string stLinkType, out int res);
        Boolean UpObject(int idCheckOut, string stTypeName, string stProductName, string stNewProductName, out int id);
        /// <summary>
        /// The int given out here is of the kind the idCheckOut parameters of the other calls take;
        /// CheckIn or CancelCheckOut then takes it back.
        /// </summary>
        Boolean CheckOut(string stTypeName, string stProductName, string stVersionNumber, int inMode, out int id);
        Boolean CheckIn(int idCheckOut);
        Boolean CancelCheckOut(int idCheckOut);
        /// <summary>
        /// The four overloads differ only in value type, chosen at compile time from the argument:
        /// 5 picks int and 5.0 picks double. A long or float also goes to double, and a null
        /// literal goes to string, the only reference type here.
        /// </summary>
        Boolean UpAttrValue(int idCheckOut, string stTypeName, string stProductName, string stVersionNumber, string stAttrName, int vaAttrValue, string stIdUnit, bool boDel);
        Boolean UpAttrValue(int idCheckOut, string stTypeName, string stProductName, string stVersionNumber, string stAttrName, string vaAttrValue, string stIdUnit, bool boDel);
        Boolean UpAttrValue(int idCheckOut, string stTypeName, string stProductName, string stVersionNumber, string stAttrName, DateTime vaAttrValue, string stIdUnit, bool boDel);
        Boolean UpAttrValue(int idCheckOut, string stTypeName, string stProductName, string stVersionNumber, string stAttrName, double vaAttrValue, string stIdUnit, bool boDel);
        /// <summary>
        /// Same four value types as UpAttrValue, with the object named by inIdVersion instead of
        /// the name triple.
        /// </summary>
        Boolean UpAttrValueById(int idCheckOut, int inIdVersion, string stAttrName, int vaAttrValue, string stIdUnit, bool boDel);
        Boolean UpAttrValueById(int idCheckOut, int inIdVersion, string stAttrName, string vaAttrValue, string stIdUnit, bool boDel);
        Boolean UpAttrValueById(int idCheckOut, int inIdVersion, string stAttrName, DateTime vaAttrValue, string stIdUnit, bool boDel);
        Boolean UpAttrValueById(int idCheckOut, int inIdVersion, string stAttrName, double vaAttrValue, string stIdUnit, bool boDel);
        /// <summary>
        /// Same four value types again, aimed at a link by inIdLink.
        /// </summary>
        Boolean UpLinkAttrValue(int idCheckOut, int inIdLink, string stAttrName, int vaAttrValue, string stIdUnit, bool boDel);
        Boolean UpLinkAttrValue(int idCheckOut, int inIdLink, string stAttrName, string vaAttrValue, string stIdUnit, bool boDel);
        Boolean UpLinkAttrValue(int idCheckOut, int inIdLink, string stAttrName, DateTime vaAttrValue, string stIdUnit, bool boDel);
        Boolean UpLinkAttrValue(int idCheckOut, int inIdLink, string stAttrName, double vaAttrValue, string stIdUnit, bool boDel);
        /// <summary>
        /// Gives the list as one string, not as a data set.
        /// </summary>
        Boolean GetDBList(out string res);
        /// <summary>
        /// GetSignatures and GetAnnotations take the same check-out and version ids and both return
        /// a data set.
        /// </summary>
        Boolean GetSignatures(int aIdCheckout, int aVersionId, out IPluginDataSet dataSet);
        Boolean GetAnnotations(int aIdCheckout, int aVersionId, out IPluginDataSet dataSet);
        Boolean SetUserSetPattern(string userSetName, string dbName, string xmlPattern);
        Boolean UpUserSet(string stUserSet, string stDBName, string stNewUserSet, string stGroupName, int inGroupOperation, bool boDel);
        Boolean GetReport(int idCheckOut, string reportName, string Params, out IPluginDataSet dataSet);
        /// <summary>
        /// The file list goes in as a single string, and the new version's id comes back through
        /// idNewVersion.
        /// </summary>
        Boolean NewVersionEx(int idCheckOut, string stTypeName, string stProductName, string stVersionNumber, string stStateName, string vaFileList, int inGroup, int inParams, out int idNewVersion);
        /// <summary>
        /// Takes both the name triple and idVersion, plus the expected size, CRC and times. Unlike
        /// the Client_GetFile calls it returns no path; the destination is the targetFile argument.
        /// </summary>
        Boolean Loodsman_ExtractFile(int idCheckout, string typeObj, string product, string version, int idVersion, string stFileName, string stLocalName, int inSize, int inCRC, DateTime dtCreate, DateTime dtModify, string targetFile);
        Boolean ClearTempUserDir();
    }
}
