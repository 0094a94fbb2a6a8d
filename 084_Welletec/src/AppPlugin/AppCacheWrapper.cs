/*
 * Adapts the host's cache interface into IAppCache methods that return the result directly; on the
 * host side, calls report success as a bool and hand results back through out parameters. Every
 * out-style call is routed through ApiCheck, which turns a false flag into a System.Exception
 * carrying the host's GetLastError text, so callers get either a value or an exception. The three
 * name getters forward straight through with no check. The wrapped object is fixed at construction
 * and never replaced.
 */
namespace Welletec.AppPlugin
{
    internal class AppCacheWrapper : IAppCache
    {
        private readonly IPluginAppCache appCache;

        /// <summary>
        /// Rejects null at construction, so every later call can use appCache without a check.
        /// </summary>
        public AppCacheWrapper(IPluginAppCache appCache)
        {
            if (appCache == null)
                throw new System.ArgumentNullException("appCache");
            this.appCache = appCache;
        }

        /// <summary>
        /// Runs only after the host call has finished. When the flag is false, the message is read
        /// from the same host object at once, before any further host call. The exception is thrown
        /// before the caller's return, so an out value from a failed call is never returned.
        /// </summary>
        private void ApiCheck(bool res)
        {
            if (!res)
                throw new System.Exception(appCache.GetLastError());
        }

        /// <summary>
        /// Unlike the data set getters, these three return the host's string as is, with no success
        /// flag and no ApiCheck.
        /// </summary>
        public string GetDBName()
        {
            return appCache.GetDBName();
        }

        public string GetUserName()
        {
            return appCache.GetUserName();
        }

        public string GetUserFullName()
        {
            return appCache.GetUserFullName();
        }

        /// <summary>
        /// Every data set getter below follows this pattern: declare the out variable, let the host
        /// fill it, check the flag, then return it. For example, if GetTypes reports false, the
        /// exception carries the host's error text and res is dropped.
        /// </summary>
        public IPluginDataSet GetTypes()
        {
            IPluginDataSet res;
            ApiCheck(appCache.GetTypes(out res));
            return res;
        }

        public IPluginDataSet GetStates()
        {
            IPluginDataSet res;
            ApiCheck(appCache.GetStates(out res));
            return res;
        }

        public IPluginDataSet GetDBProperties()
        {
            IPluginDataSet res;
            ApiCheck(appCache.GetDBProperties(out res));
            return res;
        }

        public IPluginDataSet GetLinks()
        {
            IPluginDataSet res;
            ApiCheck(appCache.GetLinks(out res));
            return res;
        }

        public IPluginDataSet GetAttributeList()
        {
            IPluginDataSet res;
            ApiCheck(appCache.GetAttributeList(out res));
            return res;
        }

        public IPluginDataSet GetUserList()
        {
            IPluginDataSet res;
            ApiCheck(appCache.GetUserList(out res));
            return res;
        }

        /// <summary>
        /// TypeName and inMode are passed through unchanged, and the wrapper gives inMode no
        /// meaning of its own.
        /// </summary>
        public IPluginDataSet GetInfoAboutType(string TypeName, int inMode)
        {
            IPluginDataSet res;
            ApiCheck(appCache.GetInfoAboutType(TypeName, inMode, out res));
            return res;
        }

        public IPluginDataSet GetLinkAttrForTypes(string ParentType, string TypeObj, string LinkType)
        {
            IPluginDataSet res;
            ApiCheck(appCache.GetLinkAttrForTypes(ParentType, TypeObj, LinkType, out res));
            return res;
        }

        public IPluginDataSet GetInfoAboutCard(string CardName, int inMode)
        {
            IPluginDataSet res;
            ApiCheck(appCache.GetInfoAboutCard(CardName, inMode, out res));
            return res;
        }

        public IPluginDataSet GetInfoAboutAttribute(string AttrName, int inMode)
        {
            IPluginDataSet res;
            ApiCheck(appCache.GetInfoAboutAttribute(AttrName, inMode, out res));
            return res;
        }

        public IPluginDataSet GetInfoAboutCurrentBase(int inMode)
        {
            IPluginDataSet res;
            ApiCheck(appCache.GetInfoAboutCurrentBase(inMode, out res));
            return res;
        }

        public string GetDefaultLink(string TypeName, string ParentTypeName)
        {
            string res;
            ApiCheck(appCache.GetDefaultLink(TypeName, ParentTypeName, out res));
            return res;
        }

        public string GetDefaultState(string TypeName)
        {
            string res;
            ApiCheck(appCache.GetDefaultState(TypeName, out res));
            return res;
        }

        /// <summary>
        /// There are two overloads, one taking a type name and one a numeric id, and each forwards
        /// to the matching host overload. The bool result is returned only after ApiCheck passes.
        /// </summary>
        public bool IsDocument(string TypeObj)
        {
            bool res;
            ApiCheck(appCache.IsDocument(TypeObj, out res));
            return res;
        }

        public bool IsDocument(int TypeId)
        {
            bool res;
            ApiCheck(appCache.IsDocument(TypeId, out res));
            return res;
        }

        public string GetTypeNameById(int Id)
        {
            string res;
            ApiCheck(appCache.GetTypeNameById(Id, out res));
            return res;
        }

        public string GetStateNameById(int Id)
        {
            string res;
            ApiCheck(appCache.GetStateNameById(Id, out res));
            return res;
        }

        public string GetLinkNameById(int Id)
        {
            string res;
            ApiCheck(appCache.GetLinkNameById(Id, out res));
            return res;
        }

        /// <summary>
        /// AIds is handed to the host as a single string, with no splitting or validation here.
        /// </summary>
        public IPluginPDMVersions LoadPDMVersionsByIds(string AIds)
        {
            IPluginPDMVersions res;
            ApiCheck(appCache.LoadPDMVersionsByIds(AIds, out res));
            return res;
        }

        public IPluginDataSet GetAutoOperationList()
        {
            IPluginDataSet res;
            ApiCheck(appCache.GetAutoOperationList(out res));
            return res;
        }
    }
}
