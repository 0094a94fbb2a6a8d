namespace Welletec.AppPlugin
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A result table of the PDM host, read row by row: First, then the fields of the current row
    /// by name, then Next until Eof.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPluginDataSet
    {
        int RecordCount { get; }
        int FieldCount { get; }
        Boolean Eof { get; }
        void First();
        void Next();
        /// <summary>
        /// Moves to the first row whose field holds the value; false when no row does.
        /// </summary>
        Boolean Locate(String fieldName, object value);
        String AsString(String fieldName);
        int AsInteger(String fieldName);
        DateTime AsDateTime(String fieldName);
        /// <summary>
        /// A row condition such as "_TYPE=3"; the rows read are those it keeps while Filtered is set.
        /// </summary>
        String Filter { get; set; }
        Boolean Filtered { get; set; }
    }
}
