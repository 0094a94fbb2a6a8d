/*
 * Walks a plugin data set from its first row to Eof. It hands each row to a callback and reports
 * progress, while a flag lets another caller stop the walk.
 */
namespace Welletec.Pilot.Converter.Tools
{
    using System;

    using Welletec.AppPlugin;

    internal class PluginDataSetExporter
    {
        private readonly IProgressUpdateListener _updateListener;
        /// <summary>
        /// Nothing here clears the flag, so once it is set every later ExportDs call also stops at
        /// its first row.
        /// </summary>
        private bool _cancelled;

        public PluginDataSetExporter(IProgressUpdateListener updateListener)
        {
            if (updateListener == null)
            {
                throw new ArgumentNullException(nameof(updateListener));
            }

            _updateListener = updateListener;
        }

        public delegate void ExportRowDelegate(IPluginDataSet ds, params object[] param);

        public bool Cancelled
        {
            get => _cancelled;
            set => _cancelled = value;
        }

        public void ExportDs(IPluginDataSet ds, ExportRowDelegate exportRow, string message, params object[] param)
        {
            var localMessage = message;
            int index = 0;

            // An empty data set gets no callback and no progress report.
            if (ds.RecordCount > 0)
            {
                ds.First();
                while (!ds.Eof)
                {
                    if (_cancelled)
                    {
                        return;
                    }

                    ExporterHelper.DoEvents();
                    exportRow(ds, param);
                    if (!string.IsNullOrEmpty(localMessage))
                    {
                        // index is zero-based and is reported after the row is handled, so 10 rows
                        // report 0 through 9 against a total of 10.
                        _updateListener.ProgressUpdated(ds.RecordCount, index, localMessage);
                    }

                    index++;
                    ds.Next();
                }
            }
        }
    }
}
