/*
 * Exports the XPS merger to MEF and hands the target file path and save listener to the wrapped
 * merger.
 */
using Welletec.Pilot.SDK;
using System;
using System.ComponentModel.Composition;

namespace Welletec.Pilot.PluginObjects.ExportObjects
{
  [Export(typeof(IXpsMerger))]
  public class XpsMerger : IXpsMerger
  {
    private readonly IXpsMerger _xpsMerger;

    public XpsMerger(IXpsMerger xpsMerger)
    {
      // A null merger is rejected at construction.
      if (xpsMerger == null)
      {
        throw new ArgumentNullException(nameof(xpsMerger));
      }

      _xpsMerger = xpsMerger;
    }

    public void SaveMergedXps(string filepath, IXpsMergerSaveListener saveListener)
    {
      _xpsMerger.SaveMergedXps(filepath, saveListener);
    }
  }
}
