/*
 * Turns the wrapped main application object's calls, which return a success flag plus an out
 * parameter, into ordinary methods that return values and throw on failure. Nearly every member
 * follows one path: pass the arguments through unchanged and in the same order, hand the returned
 * flag to ApiCheck, then return what the out parameter received, which is a data set, an int id,
 * or a string. When the flag is false, ApiCheck raises an Exception whose message is the wrapped
 * object's GetLastError text, so the caller never sees the out value. IsProject is the one member
 * that skips this check and returns the wrapped result directly.
 */
using System;

namespace Welletec.AppPlugin
{
   internal class AppMainWrapper : IAppMain
   {
      /// <summary>
      /// Assigned once in the constructor after a null check and readonly afterwards, so ApiCheck
      /// and every forwarding member can use it without checking again.
      /// </summary>
      private readonly IPluginAppMain appMain;

      /// <summary>
      /// A null argument fails here with an ArgumentNullException naming the parameter, instead of
      /// failing later at the first forwarded call.
      /// </summary>
      public AppMainWrapper(IPluginAppMain appMain)
      {
         if (appMain == null)
            throw new ArgumentNullException("appMain");
         this.appMain = appMain;
      }


      /// <summary>
      /// Converts the failure flag into an exception: false leads to exactly one GetLastError call,
      /// and that text becomes the Exception message. For example, a CheckIn whose wrapped call
      /// returns false with error text "X" surfaces as an Exception with Message "X". The text is
      /// read straight after the failing call, before anything else runs on the wrapped object.
      /// </summary>
      private void ApiCheck(bool res)
      {
         if (!res)
            throw new Exception(appMain.GetLastError());
      }

      /// <summary>
      /// Void members like this one report success only by returning normally; a false flag becomes
      /// the exception from ApiCheck, so a caller that must tolerate failure has to catch it.
      /// </summary>
      public void Client_CreateFile(string targetFile, int idCheckout, int idVersion, string fileName)
      {
         ApiCheck(appMain.Client_CreateFile(targetFile, idCheckout, idVersion, fileName));
      }

      /// <summary>
      /// Takes the same checkout id, version id and file name as Client_CreateFile but no target
      /// path.
      /// </summary>
      public void Client_DeleteFile(int idCheckout, int idVersion, string fileName)
      {
         ApiCheck(appMain.Client_DeleteFile(idCheckout, idVersion, fileName));
      }

      /// <summary>
      /// Same argument shape as Client_CreateFile; the two differ only in which wrapped call they
      /// reach.
      /// </summary>
      public void Client_UpdateFile(string targetFile, int idCheckout, int idVersion, string fileName)
      {
         ApiCheck(appMain.Client_UpdateFile(targetFile, idCheckout, idVersion, fileName));
      }

      /// <summary>
      /// C# requires the wrapped call to assign the out path, but the path is returned only when
      /// ApiCheck does not throw.
      /// </summary>
      public string Client_GetFilePath(int idVersion, string stFileName)
      {
         string path;
         ApiCheck(appMain.Client_GetFilePath(idVersion, stFileName, out path));
         return path;
      }

      /// <summary>
      /// Identifies the file by type, product and version strings plus size, CRC and two
      /// timestamps, all forwarded unchanged together with revertLocalChanges; the result is the
      /// path the wrapped call writes to its out parameter.
      /// </summary>
      public string Client_GetFile(int idCheckout, string stTypeObj, string stProduct, string stVersion, string stFileName, string stLocalName, int inSize, int inCRC, DateTime dtCreate,
         DateTime dtModify, bool revertLocalChanges)
      {
         string path;
         ApiCheck(appMain.Client_GetFile(idCheckout, stTypeObj, stProduct, stVersion, stFileName, stLocalName, inSize, inCRC, dtCreate, dtModify, revertLocalChanges, out path));
         return path;
      }

      /// <summary>
      /// Same as Client_GetFile except that the version is named by its numeric id instead of three
      /// strings; the other arguments and the returned path are handled the same way.
      /// </summary>
      public string Client_GetFileById(int idCheckout, int idVersion, string stFileName, string stLocalName, int inSize, int inCRC, DateTime dtCreate, DateTime dtModify,
         bool revertLocalChanges)
      {
         string path;
         ApiCheck(appMain.Client_GetFileById(idCheckout, idVersion, stFileName, stLocalName, inSize, inCRC, dtCreate, dtModify, revertLocalChanges, out path));
         return path;
      }

      /// <summary>
      /// The outcome comes back as a data set, not a boolean, so whatever the check finds has to be
      /// read from the returned set's contents.
      /// </summary>
      public IPluginDataSet CheckUniqueName(string stTypeName, string stProductName)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.CheckUniqueName(stTypeName, stProductName, out dataSet));
         return dataSet;
      }

      /// <summary>
      /// The returned int comes from the out parameter and is separate from the success flag: a
      /// false flag throws, while a successful call returns whatever int the wrapped call wrote.
      /// </summary>
      public int ExistsObject(int idCheckOut, string stTypeName, string stProductName, string stVersionNumber, int inIdVersion)
      {
         int res;
         ApiCheck(appMain.ExistsObject(idCheckOut, stTypeName, stProductName, stVersionNumber, inIdVersion, out res));
         return res;
      }

      /// <summary>
      /// All eight arguments pass through in declaration order; the string filters, including
      /// stAttrCondition and stProjects, reach the wrapped call exactly as given, with no trimming
      /// or null replacement here.
      /// </summary>
      public IPluginDataSet FindObjects(int idCheckOut, string stTypeName, string stProductName, string stVersionNumber, string stStateName, string stAttrCondition, string stProjects,
         string stLinkType)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.FindObjects(idCheckOut, stTypeName, stProductName, stVersionNumber, stStateName, stAttrCondition, stProjects, stLinkType, out dataSet));
         return dataSet;
      }

      /// <summary>
      /// stSearchXml is forwarded as a raw string; this wrapper neither parses nor validates it, so
      /// malformed text surfaces only as an exception if the wrapped call returns false.
      /// </summary>
      public IPluginDataSet FindObjectsInContext2(int idCheckOut, string stContext, string stSearchXml, int inParams)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.FindObjectsInContext2(idCheckOut, stContext, stSearchXml, inParams, out dataSet));
         return dataSet;
      }

      /// <summary>
      /// ids is a single string passed unchanged, so several ids must already be combined into it
      /// by the caller.
      /// </summary>
      public IPluginDataSet GetAllLinkedObjects(int idCheckOut, string ids, int inParams)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetAllLinkedObjects(idCheckOut, ids, inParams, out dataSet));
         return dataSet;
      }

      /// <summary>
      /// Parameterless lookups like this one still go through ApiCheck, so they can throw even
      /// though they take no input.
      /// </summary>
      public IPluginDataSet GetAttributeList()
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetAttributeList(out dataSet));
         return dataSet;
      }

      /// <summary>
      /// Both id lists are single strings forwarded unchanged, in the order stIds then stAttrIds.
      /// </summary>
      public IPluginDataSet GetAttributesValues2(string stIds, string stAttrIds)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetAttributesValues2(stIds, stAttrIds, out dataSet));
         return dataSet;
      }

      public IPluginDataSet GetAttrImageValueById(int idCheckOut, int inIdVersion, string stAttrName, int inIdLink)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetAttrImageValueById(idCheckOut, inIdVersion, stAttrName, inIdLink, out dataSet));
         return dataSet;
      }

      /// <summary>
      /// Several GetInfoAbout members from here on take an int mode that is forwarded unchanged;
      /// this wrapper gives it no meaning of its own.
      /// </summary>
      public IPluginDataSet GetInfoAboutAttribute(string stAttrName, int inMode)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetInfoAboutAttribute(stAttrName, inMode, out dataSet));
         return dataSet;
      }

      public IPluginDataSet GetInfoAboutCard(string stCardName, int inMode)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetInfoAboutCard(stCardName, inMode, out dataSet));
         return dataSet;
      }

      public IPluginDataSet GetInfoAboutCurrentBase(int inMode)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetInfoAboutCurrentBase(inMode, out dataSet));
         return dataSet;
      }

      /// <summary>
      /// Takes no checkout id and no mode; only the data set from the out parameter is returned.
      /// </summary>
      public IPluginDataSet GetInfoAboutCurrentUser()
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetInfoAboutCurrentUser(out dataSet));
         return dataSet;
      }

      public IPluginDataSet GetInfoAboutLink(int idCheckOut, int inIdLink, int inMode)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetInfoAboutLink(idCheckOut, inIdLink, inMode, out dataSet));
         return dataSet;
      }

      public IPluginDataSet GetInfoAboutType(string stTypeName, int inMode)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetInfoAboutType(stTypeName, inMode, out dataSet));
         return dataSet;
      }

      public IPluginDataSet GetInfoAboutUserSet(string stUserSet, string stDBName, int inMode)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetInfoAboutUserSet(stUserSet, stDBName, inMode, out dataSet));
         return dataSet;
      }

      /// <summary>
      /// Accepts the type, product and version strings as well as inIdVersion and forwards all of
      /// them; which of them the wrapped call uses is not decided here.
      /// </summary>
      public IPluginDataSet GetInfoAboutVersion(int idCheckOut, string stTypeName, string stProductName, string stVersionNumber, int inIdVersion, int inMode)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetInfoAboutVersion(idCheckOut, stTypeName, stProductName, stVersionNumber, inIdVersion, inMode, out dataSet));
         return dataSet;
      }

      /// <summary>
      /// stIds is one string forwarded as is, alongside the checkout id.
      /// </summary>
      public IPluginDataSet GetInfoAboutVersionsFiles(int idCheckOut, string stIds)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetInfoAboutVersionsFiles(idCheckOut, stIds, out dataSet));
         return dataSet;
      }

      public IPluginDataSet GetInfoAboutVersionsPrivileges(string stIds)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetInfoAboutVersionsPrivileges(stIds, out dataSet));
         return dataSet;
      }

      public IPluginDataSet GetLinkAttrForTypes(string stParentType, string stChildType, string stLinkType)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetLinkAttrForTypes(stParentType, stChildType, stLinkType, out dataSet));
         return dataSet;
      }

      public IPluginDataSet GetLinkAttributes(int idCheckOut, int inIdLink)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetLinkAttributes(idCheckOut, inIdLink, out dataSet));
         return dataSet;
      }

      /// <summary>
      /// The boolean is forwarded unchanged as the fourth argument.
      /// </summary>
      public IPluginDataSet GetLinkedFast(int idCheckOut, int inIdVersion, string stLinkType, bool boInverse)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetLinkedFast(idCheckOut, inIdVersion, stLinkType, boInverse, out dataSet));
         return dataSet;
      }

      /// <summary>
      /// Same parameters as GetLinkedFast; the two differ only in the wrapped method they call.
      /// </summary>
      public IPluginDataSet GetLinkedFast2(int idCheckOut, int inIdVersion, string stLinkType, bool boInverse)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetLinkedFast2(idCheckOut, inIdVersion, stLinkType, boInverse, out dataSet));
         return dataSet;
      }

      /// <summary>
      /// Three boolean flags are forwarded positionally as boInverse, boFullLink, boGroupByProduct;
      /// swapping two of them still compiles, so this order must stay aligned with the wrapped
      /// signature.
      /// </summary>
      public IPluginDataSet GetLinkedObjects2(int idCheckOut, int inIdVersion, string stLinkType, bool boInverse, bool boFullLink, bool boGroupByProduct)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetLinkedObjects2(idCheckOut, inIdVersion, stLinkType, boInverse, boFullLink, boGroupByProduct, out dataSet));
         return dataSet;
      }

      public IPluginDataSet GetLinkedObjectsAndFiles(int idCheckOut, string stTypeName, string stProductName, string stVersionNumber, string stLinkType, bool boFullLink,
         bool boViewOnlyDocuments)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetLinkedObjectsAndFiles(idCheckOut, stTypeName, stProductName, stVersionNumber, stLinkType, boFullLink, boViewOnlyDocuments, out dataSet));
         return dataSet;
      }

      /// <summary>
      /// Takes both the string identification and inIdVersion, plus the same three positional flags
      /// as GetLinkedObjects2, all forwarded in declaration order.
      /// </summary>
      public IPluginDataSet GetLinkedObjectsEx(int idCheckOut, string stTypeName, string stProductName, string stVersionNumber, int inIdVersion, string stLinkType,
         bool boInverse, bool boFullLink, bool boGroupByProduct)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetLinkedObjectsEx(idCheckOut, stTypeName, stProductName, stVersionNumber, inIdVersion, stLinkType, boInverse, boFullLink, boGroupByProduct, out dataSet));
         return dataSet;
      }

      /// <summary>
      /// The two version ids are passed in the same order they are received; exchanging them sends
      /// a different query.
      /// </summary>
      public IPluginDataSet GetLinks(int idCheckOut, int inIdVersion1, int inIdVersion2)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetLinks(idCheckOut, inIdVersion1, inIdVersion2, out dataSet));
         return dataSet;
      }

      public IPluginDataSet GetLObjs(int idCheckOut, int inIdVersion, bool boInverse)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetLObjs(idCheckOut, inIdVersion, boInverse, out dataSet));
         return dataSet;
      }

      public IPluginDataSet GetLockedObjects(int idCheckOut, int inParams)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetLockedObjects(idCheckOut, inParams, out dataSet));
         return dataSet;
      }

      /// <summary>
      /// The int mode is forwarded unchanged after the id string.
      /// </summary>
      public IPluginDataSet GetPrivilegesForObjects(int idCheckOut, string stIds, int mode)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetPrivilegesForObjects(idCheckOut, stIds, mode, out dataSet));
         return dataSet;
      }

      public IPluginDataSet GetProjectList2(int idCheckOut, int inParams)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetProjectList2(idCheckOut, inParams, out dataSet));
         return dataSet;
      }

      public IPluginDataSet GetProjectListEx(int idCheckOut, bool boWithAttrs)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetProjectListEx(idCheckOut, boWithAttrs, out dataSet));
         return dataSet;
      }

      public IPluginDataSet GetPropObjects2(int idCheckOut, string stObjects, int inParams)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetPropObjects2(idCheckOut, stObjects, inParams, out dataSet));
         return dataSet;
      }

      /// <summary>
      /// The parameter Ids keeps its own capitalisation and is forwarded unchanged with stAttrIds.
      /// </summary>
      public IPluginDataSet GetPropObjects3(int idCheckOut, string Ids, string stAttrIds)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetPropObjects3(idCheckOut, Ids, stAttrIds, out dataSet));
         return dataSet;
      }

      public IPluginDataSet GetStateList()
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetStateList(out dataSet));
         return dataSet;
      }

      /// <summary>
      /// Forwards the string triple, inIdVersion, the link type and the attribute flag in
      /// declaration order.
      /// </summary>
      public IPluginDataSet GetTree(int idCheckOut, string stTypeName, string stProductName, string stVersionNumber, int inIdVersion, string stLinkType, bool boWithAttrs)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetTree(idCheckOut, stTypeName, stProductName, stVersionNumber, inIdVersion, stLinkType, boWithAttrs, out dataSet));
         return dataSet;
      }

      public IPluginDataSet GetTree2(int idCheckOut, int inIdVersion, string stLinkType, int inParams)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetTree2(idCheckOut, inIdVersion, stLinkType, inParams, out dataSet));
         return dataSet;
      }

      public IPluginDataSet GetTypeList()
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetTypeList(out dataSet));
         return dataSet;
      }

      public IPluginDataSet GetUserGroupList()
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetUserGroupList(out dataSet));
         return dataSet;
      }

      public IPluginDataSet GetUserList()
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetUserList(out dataSet));
         return dataSet;
      }

      public IPluginDataSet GetVersionList(int idCheckOut, string stTypeName, string stProductName)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetVersionList(idCheckOut, stTypeName, stProductName, out dataSet));
         return dataSet;
      }

      public IPluginDataSet GetVersionList2(int idCheckOut, int inIdType, string stProductName)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetVersionList2(idCheckOut, inIdType, stProductName, out dataSet));
         return dataSet;
      }

      /// <summary>
      /// Ten positional arguments: the parent strings, the child strings, link type, state and a
      /// flag. Swapping two of the string arguments compiles but sends the wrong value, so the
      /// order must match the wrapped call; the int written to res is returned.
      /// </summary>
      public int InsertObject(int idCheckOut, string stParentType, string stParentProduct, string stParentVersion, string stChildType, string stChildProduct, string stChildVersion,
         string stLinkType, string stState, bool boKeyInsert)
      {
         int res;
         ApiCheck(appMain.InsertObject(idCheckOut, stParentType, stParentProduct, stParentVersion, stChildType, stChildProduct, stChildVersion, stLinkType, stState, boKeyInsert, out res));
         return res;
      }

      /// <summary>
      /// Returns the wrapped boolean directly. Unlike the other members, a false result is not
      /// turned into an exception and GetLastError is not consulted, so false reaches the caller as
      /// an ordinary value.
      /// </summary>
      public bool IsProject(string stTypeName, string stProductName, bool boIsProject)
      {
         return appMain.IsProject(stTypeName, stProductName, boIsProject);
      }

      /// <summary>
      /// Void; only the absence of an exception confirms that the wrapped call succeeded.
      /// </summary>
      public void KillVersionById(int idCheckOut, int inIdVersion)
      {
         ApiCheck(appMain.KillVersionById(idCheckOut, inIdVersion));
      }

      /// <summary>
      /// Unlike KillVersionById, this takes an id string and an int option and returns the data set
      /// written by the wrapped call.
      /// </summary>
      public IPluginDataSet KillVersions(int idCheckOut, string stIds, int inParams)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.KillVersions(idCheckOut, stIds, inParams, out dataSet));
         return dataSet;
      }

      /// <summary>
      /// Returns the id written to the out parameter; that value is returned only after ApiCheck
      /// passes.
      /// </summary>
      public int NewObject(int idCheckOut, string stTypeName, string stStateName, string stProductName, int inProject)
      {
         int id;
         ApiCheck(appMain.NewObject(idCheckOut, stTypeName, stStateName, stProductName, inProject, out id));
         return id;
      }

      public void NewUserSet(string stUserSet, string stDBName, string stParentUserSet)
      {
         ApiCheck(appMain.NewUserSet(stUserSet, stDBName, stParentUserSet));
      }

      /// <summary>
      /// Same pattern as the data-set members, with the out variable named set.
      /// </summary>
      public IPluginDataSet OpenUserSet2(string stUserSet, int inParams)
      {
         IPluginDataSet set;
         ApiCheck(appMain.OpenUserSet2(stUserSet, inParams, out set));
         return set;
      }

      public void UpdateStateOnObjectById(int idCheckOut, int inIdVersion, string stStateName)
      {
         ApiCheck(appMain.UpdateStateOnObjectById(idCheckOut, inIdVersion, stStateName));
      }

      /// <summary>
      /// Twelve arguments forwarded positionally, nine of them strings followed by an id and two
      /// flags; nothing is returned, so success is signalled only by the absence of an exception.
      /// </summary>
      public void UpFindPattern(string stFindPattern, string stUserSet, string stDBName, string stTypePattern, string stProductPattern, string stVersionPattern,
         string stStatePattern, string stAttrCondition, string stProjectPattern, int idPattern, bool boActive, bool boDel)
      {
         ApiCheck(appMain.UpFindPattern(stFindPattern, stUserSet, stDBName, stTypePattern, stProductPattern, stVersionPattern, stStatePattern, stAttrCondition, stProjectPattern, idPattern, boActive, boDel));
      }

      /// <summary>
      /// The int privileges argument keeps its spelling inPriveleges, and dtFinishTime is forwarded
      /// as given.
      /// </summary>
      public void UpGrantOnVersion(int idCheckOut, string stTypeName, string stProductName, string stVersionNumber, string stOrgUnitName, int inPriveleges, DateTime dtFinishTime,
         bool boDel)
      {
         ApiCheck(appMain.UpGrantOnVersion(idCheckOut, stTypeName, stProductName, stVersionNumber, stOrgUnitName, inPriveleges, dtFinishTime, boDel));
      }

      /// <summary>
      /// Takes inIdLink as an input and also returns the int the wrapped call writes to res; the
      /// two values are kept separate here.
      /// </summary>
      public int UpLink(int idCheckOut, string stParentType, string stParentProduct, string stParentVersion, string stChildType, string stChildProduct, string stChildVersion,
         int inIdLink, string stIdUnit, bool boDel, string stLinkType)
      {
         int res;
         ApiCheck(appMain.UpLink(idCheckOut, stParentType, stParentProduct, stParentVersion, stChildType, stChildProduct, stChildVersion, inIdLink, stIdUnit, boDel, stLinkType, out res));
         return res;
      }

      /// <summary>
      /// Returns the id from the out parameter after forwarding the old and new product names in
      /// that order.
      /// </summary>
      public int UpObject(int idCheckOut, string stTypeName, string stProductName, string stNewProductName)
      {
         int id;
         ApiCheck(appMain.UpObject(idCheckOut, stTypeName, stProductName, stNewProductName, out id));
         return id;
      }

      /// <summary>
      /// Returns the id written by the wrapped call; it has the same int type as the idCheckOut
      /// argument that CheckIn, CancelCheckOut and most other members take.
      /// </summary>
      public int CheckOut(string stTypeName, string stProductName, string stVersionNumber, int inMode)
      {
         int id;
         ApiCheck(appMain.CheckOut(stTypeName, stProductName, stVersionNumber, inMode, out id));
         return id;
      }

      /// <summary>
      /// Void; a false flag from the wrapped call becomes an exception through ApiCheck.
      /// </summary>
      public void CheckIn(int idCheckOut)
      {
         ApiCheck(appMain.CheckIn(idCheckOut));
      }

      /// <summary>
      /// Same shape as CheckIn: one id in, nothing returned, and an exception on failure.
      /// </summary>
      public void CancelCheckOut(int idCheckOut)
      {
         ApiCheck(appMain.CancelCheckOut(idCheckOut));
      }

      /// <summary>
      /// Four overloads differ only in the type of vaAttrValue, and C# picks one from the
      /// argument's compile-time type. For example, passing 3 binds to this int overload, 3.0 to
      /// the double one, a DateTime to the DateTime one and a string to the string one.
      /// </summary>
      public void UpAttrValue(int idCheckOut, string stTypeName, string stProductName, string stVersionNumber, string stAttrName, int vaAttrValue, string stIdUnit, bool boDel)
      {
         ApiCheck(appMain.UpAttrValue(idCheckOut, stTypeName, stProductName, stVersionNumber, stAttrName, vaAttrValue, stIdUnit, boDel));
      }

      public void UpAttrValue(int idCheckOut, string stTypeName, string stProductName, string stVersionNumber, string stAttrName, string vaAttrValue, string stIdUnit, bool boDel)
      {
         ApiCheck(appMain.UpAttrValue(idCheckOut, stTypeName, stProductName, stVersionNumber, stAttrName, vaAttrValue, stIdUnit, boDel));
      }

      public void UpAttrValue(int idCheckOut, string stTypeName, string stProductName, string stVersionNumber, string stAttrName, DateTime vaAttrValue, string stIdUnit, bool boDel)
      {
         ApiCheck(appMain.UpAttrValue(idCheckOut, stTypeName, stProductName, stVersionNumber, stAttrName, vaAttrValue, stIdUnit, boDel));
      }

      public void UpAttrValue(int idCheckOut, string stTypeName, string stProductName, string stVersionNumber, string stAttrName, double vaAttrValue, string stIdUnit, bool boDel)
      {
         ApiCheck(appMain.UpAttrValue(idCheckOut, stTypeName, stProductName, stVersionNumber, stAttrName, vaAttrValue, stIdUnit, boDel));
      }

      /// <summary>
      /// Same four-way overload set as UpAttrValue, but the object is named by inIdVersion instead
      /// of the string triple.
      /// </summary>
      public void UpAttrValueById(int idCheckOut, int inIdVersion, string stAttrName, int vaAttrValue, string stIdUnit, bool boDel)
      {
         ApiCheck(appMain.UpAttrValueById(idCheckOut, inIdVersion, stAttrName, vaAttrValue, stIdUnit, boDel));
      }

      public void UpAttrValueById(int idCheckOut, int inIdVersion, string stAttrName, string vaAttrValue, string stIdUnit, bool boDel)
      {
         ApiCheck(appMain.UpAttrValueById(idCheckOut, inIdVersion, stAttrName, vaAttrValue, stIdUnit, boDel));
      }

      public void UpAttrValueById(int idCheckOut, int inIdVersion, string stAttrName, DateTime vaAttrValue, string stIdUnit, bool boDel)
      {
         ApiCheck(appMain.UpAttrValueById(idCheckOut, inIdVersion, stAttrName, vaAttrValue, stIdUnit, boDel));
      }

      public void UpAttrValueById(int idCheckOut, int inIdVersion, string stAttrName, double vaAttrValue, string stIdUnit, bool boDel)
      {
         ApiCheck(appMain.UpAttrValueById(idCheckOut, inIdVersion, stAttrName, vaAttrValue, stIdUnit, boDel));
      }

      /// <summary>
      /// Same four-way overload set again, targeting a link by inIdLink instead of an object
      /// version.
      /// </summary>
      public void UpLinkAttrValue(int idCheckOut, int inIdLink, string stAttrName, int vaAttrValue, string stIdUnit, bool boDel)
      {
         ApiCheck(appMain.UpLinkAttrValue(idCheckOut, inIdLink, stAttrName, vaAttrValue, stIdUnit, boDel));
      }

      public void UpLinkAttrValue(int idCheckOut, int inIdLink, string stAttrName, string vaAttrValue, string stIdUnit, bool boDel)
      {
         ApiCheck(appMain.UpLinkAttrValue(idCheckOut, inIdLink, stAttrName, vaAttrValue, stIdUnit, boDel));
      }

      public void UpLinkAttrValue(int idCheckOut, int inIdLink, string stAttrName, DateTime vaAttrValue, string stIdUnit, bool boDel)
      {
         ApiCheck(appMain.UpLinkAttrValue(idCheckOut, inIdLink, stAttrName, vaAttrValue, stIdUnit, boDel));
      }

      public void UpLinkAttrValue(int idCheckOut, int inIdLink, string stAttrName, double vaAttrValue, string stIdUnit, bool boDel)
      {
         ApiCheck(appMain.UpLinkAttrValue(idCheckOut, inIdLink, stAttrName, vaAttrValue, stIdUnit, boDel));
      }

      /// <summary>
      /// Returns the string written to the out parameter; this wrapper does not split or parse it.
      /// </summary>
      public string GetDBList()
      {
         string res;
         ApiCheck(appMain.GetDBList(out res));
         return res;
      }

      /// <summary>
      /// Uses aIdCheckout and aVersionId naming but follows the same forward, check and return
      /// pattern.
      /// </summary>
      public IPluginDataSet GetSignatures(int aIdCheckout, int aVersionId)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetSignatures(aIdCheckout, aVersionId, out dataSet));
         return dataSet;
      }

      public IPluginDataSet GetAnnotations(int aIdCheckout, int aVersionId)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetAnnotations(aIdCheckout, aVersionId, out dataSet));
         return dataSet;
      }


      /// <summary>
      /// xmlPattern is forwarded as an unparsed string.
      /// </summary>
      public void SetUserSetPattern(string userSetName, string dbName, string xmlPattern)
      {
         ApiCheck(appMain.SetUserSetPattern(userSetName, dbName, xmlPattern));
      }

      public void UpUserSet(string stUserSet, string stDBName, string stNewUserSet, string stGroupName, int inGroupOperation, bool boDel)
      {
         ApiCheck(appMain.UpUserSet(stUserSet, stDBName, stNewUserSet, stGroupName, inGroupOperation, boDel));
      }

      /// <summary>
      /// Params is passed to the wrapped call as one string, unchanged.
      /// </summary>
      public IPluginDataSet GetReport(int idCheckOut, string reportName, string Params)
      {
         IPluginDataSet dataSet;
         ApiCheck(appMain.GetReport(idCheckOut, reportName, Params, out dataSet));
         return dataSet;
      }


      /// <summary>
      /// vaFileList is a single string forwarded unchanged, and the new version's id comes from the
      /// out parameter.
      /// </summary>
      public int NewVersionEx(int idCheckOut, string stTypeName, string stProductName, string stVersionNumber, string stStateName, string vaFileList, int inGroup, int inParams)
      {
         int idNewVersion;
         ApiCheck(appMain.NewVersionEx(idCheckOut, stTypeName, stProductName, stVersionNumber, stStateName, vaFileList, inGroup, inParams, out idNewVersion));
         return idNewVersion;
      }


      /// <summary>
      /// Takes the string identification together with idVersion, the file metadata and targetFile;
      /// it is void, so success is signalled only by the absence of an exception.
      /// </summary>
      public void Loodsman_ExtractFile(int idCheckout, string typeObj, string product, string version, int idVersion, string stFileName, string stLocalName, int inSize,
         int inCRC, DateTime dtCreate, DateTime dtModify, string targetFile)
      {
         ApiCheck(appMain.Loodsman_ExtractFile(idCheckout, typeObj, product, version, idVersion, stFileName, stLocalName, inSize, inCRC, dtCreate, dtModify, targetFile));
      }


      /// <summary>
      /// No arguments; the call still goes through ApiCheck and can throw.
      /// </summary>
      public void ClearTempUserDir()
      {
         ApiCheck(appMain.ClearTempUserDir());
      }
   }
}
