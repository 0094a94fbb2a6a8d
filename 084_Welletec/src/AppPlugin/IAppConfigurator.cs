namespace Welletec.AppPlugin
{
    using System;

    /// <summary>
    /// The host's configurator API (sort cases of the object tree) in the form the plugin calls it:
    /// a failed host call throws with the host's error text.
    /// </summary>
    public interface IAppConfigurator
    {
        IPluginDataSet GetSortCase(string stProfile, string stType, string stLink, int inIndex);
        IPluginDataSet GetSortTypes(int inIdCase);
        IPluginDataSet GetSortTree(int inIdCase);
        IPluginDataSet GetSortTable(int inIdCase);
    }
}
