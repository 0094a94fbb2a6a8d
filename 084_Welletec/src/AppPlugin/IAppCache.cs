/*
 * Declares read-only lookups over database metadata. It covers the database and user names,
 * datasets of types, states, links, attributes, users and auto operations, and conversions from
 * numeric ids to names. Every member returns its value directly, while IPluginAppCache declares
 * the same lookups as Boolean results with out parameters.
 */
namespace Welletec.AppPlugin
{
    using System;

    public interface IAppCache
    {
        string GetDBName();
        string GetUserName();
        string GetUserFullName();

        IPluginDataSet GetTypes();
        IPluginDataSet GetStates();
        IPluginDataSet GetDBProperties();
        IPluginDataSet GetLinks();
        IPluginDataSet GetAttributeList();
        IPluginDataSet GetUserList();

        IPluginDataSet GetInfoAboutType(String TypeName, int inMode);
        IPluginDataSet GetLinkAttrForTypes(String ParentType, String TypeObj, String LinkType);
        IPluginDataSet GetInfoAboutCard(String CardName, int inMode);
        IPluginDataSet GetInfoAboutAttribute(String AttrName, int inMode);
        IPluginDataSet GetInfoAboutCurrentBase(int inMode);
        IPluginDataSet GetAutoOperationList();

        String GetTypeNameById(int Id);
        String GetStateNameById(int Id);
        String GetLinkNameById(int Id);
        String GetDefaultLink(String TypeName, String ParentTypeName);
        String GetDefaultState(String TypeName);

        /// <summary>
        /// IsDocument is overloaded so a caller can pass either the type name as a string or the
        /// int type id.
        /// </summary>
        Boolean IsDocument(String TypeObj);
        Boolean IsDocument(int TypeId);

        IPluginPDMVersions LoadPDMVersionsByIds(String AIds);
    }
}
