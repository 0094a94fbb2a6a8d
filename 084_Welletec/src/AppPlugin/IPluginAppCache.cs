/*
 * Declares the metadata lookups of IAppCache in a COM-callable form. Each query returns a Boolean
 * and hands its value back through an out parameter, and a GetLastError string sits alongside
 * them.
 */
namespace Welletec.AppPlugin
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// With InterfaceIsIUnknown the declaration order of these members is the order of the COM
    /// vtable slots. Inserting, removing or reordering a member therefore shifts every later slot
    /// for clients built against the current layout, so new members belong at the end.
    /// </summary>
    [Guid("4EF6FD95-63AD-4E73-B028-B9AE93B74295")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPluginAppCache
    {
        string GetLastError();
        string GetDBName();
        String GetUserName();
        String GetUserFullName();
        Boolean GetTypes(out IPluginDataSet ds);
        Boolean GetStates(out IPluginDataSet ds);
        Boolean GetDBProperties(out IPluginDataSet ds);
        Boolean GetLinks(out IPluginDataSet ds);
        Boolean GetAttributeList(out IPluginDataSet ds);
        Boolean GetUserList(out IPluginDataSet ds);
        Boolean GetInfoAboutType(String TypeName, int inMode, out IPluginDataSet ds);
        Boolean GetLinkAttrForTypes(String ParentType, String TypeObj, String LinkType, out IPluginDataSet ds);
        Boolean GetInfoAboutCard(String CardName, int inMode, out IPluginDataSet ds);
        Boolean GetInfoAboutAttribute(String AttrName, int inMode, out IPluginDataSet ds);
        Boolean GetInfoAboutCurrentBase(int inMode, out IPluginDataSet ds);
        Boolean GetDefaultLink(String TypeName, String ParentTypeName, out String res);
        Boolean GetDefaultState(String TypeName, out String res);
        Boolean IsDocument(String TypeObj, out bool res);
        Boolean IsDocument(int TypeId, out bool res);
        Boolean GetTypeNameById(int Id, out String res);
        Boolean GetStateNameById(int Id, out String res);
        Boolean GetLinkNameById(int Id, out String res);
        Boolean LoadPDMVersionsByIds(String AIds, out IPluginPDMVersions res);

        Boolean GetAutoOperationList(out IPluginDataSet ds);
    }
}
