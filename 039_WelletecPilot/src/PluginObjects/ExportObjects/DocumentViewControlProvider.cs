/*
 * Exports the document view control provider to MEF under its interface. Both lookups, the
 * displayed file from a snapshot and the control by object id, are handed to the wrapped provider.
 * It does not derive from MarshalByRefObject.
 */
using Welletec.Pilot.SDK;
using System;
using System.ComponentModel.Composition;

namespace Welletec.Pilot.PluginObjects.ExportObjects
{
  [Export(typeof(IDocumentViewControlProvider))]
  public class DocumentViewControlProvider : IDocumentViewControlProvider
  {
    private IDocumentViewControlProvider _documentViewControl;

    public DocumentViewControlProvider(IDocumentViewControlProvider documentViewControl)
    {
      _documentViewControl = documentViewControl;
    }

    public IFile GetDisplayedFile(IFilesSnapshot snapshot)
    {
      return _documentViewControl.GetDisplayedFile(snapshot);
    }

    public IDocumentViewControl GetDocumentViewControl(Guid objectId)
    {
      return _documentViewControl.GetDocumentViewControl(objectId);
    }
  }
}
