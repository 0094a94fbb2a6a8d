namespace Welletec.AppPlugin
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// COM form of IAppConfigurator as the PDM host exposes it: each call returns a success flag and
    /// gives its data set through an out parameter.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPluginAppConfigurator
    {
        string GetLastError();
        Boolean GetSortCase(string stProfile, string stType, string stLink, int inIndex, out IPluginDataSet dataSet);
        Boolean GetSortTypes(int inIdCase, out IPluginDataSet dataSet);
        Boolean GetSortTree(int inIdCase, out IPluginDataSet dataSet);
        Boolean GetSortTable(int inIdCase, out IPluginDataSet dataSet);
    }
}
