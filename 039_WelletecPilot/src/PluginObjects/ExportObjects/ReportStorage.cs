/*
 * Exports report storage to MEF and forwards every operation to the wrapped storage. These are
 * change tracking, commit and revert by report id, reading file data by object and optional file
 * version, writing data through a callback, and the Changed event.
 */
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Reports;
using System;
using System.ComponentModel.Composition;

namespace Welletec.Pilot.PluginObjects.ExportObjects
{
  [Export(typeof(IReportStorage))]
  public class ReportStorage : IReportStorage
  {
    private readonly IReportStorage _reportStorage;

    public ReportStorage(IReportStorage reportStorage)
    {
      _reportStorage = reportStorage;
    }

    public bool HasChanges(Guid reportId)
    {
      return _reportStorage.HasChanges(reportId);
    }

    public DateTime GetLastModifiedTime(Guid reportId)
    {
      return _reportStorage.GetLastModifiedTime(reportId);
    }

    public void CommitChanges(Guid reportId)
    {
      _reportStorage.CommitChanges(reportId);
    }

    /// <summary>
    /// The file name is passed on to the wrapped storage's file-name overload.
    /// </summary>
    public void CommitChanges(Guid reportId, string fileName)
    {
      _reportStorage.CommitChanges(reportId, fileName);
    }

    public void RevertChanges(Guid reportId)
    {
      _reportStorage.RevertChanges(reportId);
    }

    /// <summary>
    /// fileVersionId may be null; it is passed on unchanged.
    /// </summary>
    public byte[] GetData(Guid objId, Guid? fileVersionId)
    {
      return _reportStorage.GetData(objId, fileVersionId);
    }

    public void SetData(Guid objId, Func<IDataObject, byte[]> getData)
    {
      // The callback is handed over, not called here, so it runs whenever the wrapped storage
      // invokes it.
      _reportStorage.SetData(objId, getData);
    }

    public event EventHandler<ReportStorageChangedEventArgs> Changed
    {
      add { _reportStorage.Changed += value; }
      remove { _reportStorage.Changed -= value; }
    }
  }
}
