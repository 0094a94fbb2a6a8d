/*
 * Builds DevExpress editors for Pilot parameter types. Each editor is a button edit that cannot be
 * typed into; clicking it runs the provider's chooser, and its display text comes from the
 * provider's format provider.
 */
using System;
using System.Linq;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraReports.Native;
using Welletec.Pilot.SDK.Reports;

namespace Welletec.Pilot.Pilot.Reports
{
    public class ParametersRepositoryItemCreator : IRepositoryItemCreator
    {
        private readonly IReportParameterProvider _reportParameterProvider;

        public ParametersRepositoryItemCreator(IReportParameterProvider reportParameterProvider)
        {
            _reportParameterProvider = reportParameterProvider;
        }

        public RepositoryItem CreateRepositoryItem(DevExpress.XtraReports.Parameters.Parameter parameter, Type dataType)
        {
	        // The match requires exact type equality and the first match wins. A type with no
	        // provider entry gives null.
	        var reportParameter = _reportParameterProvider.GetReportParameters().FirstOrDefault(x => x.Type == dataType);
			if (reportParameter != null)
            {
                var editingValueConverter = reportParameter.GetFormatProvider(parameter.MultiValue);
                // The parameter's MultiValue flag selects both the chooser and the formatter.
                return CreateButtonEdit<object>(() => reportParameter.Choose(parameter.MultiValue), editingValueConverter);
            }
            return null;
        }

        private RepositoryItemButtonEdit CreateButtonEdit<T>(Func<T> edit, IFormatProvider formatter)
        {
            var item = new RepositoryItemButtonEdit();
            item.DisplayFormat.FormatType = FormatType.Custom;
            item.DisplayFormat.Format = formatter;
            item.TextEditStyle = TextEditStyles.DisableTextEditor;
            item.ButtonClick += (o, e) =>
            {
                var piedit = ((ButtonEdit)o);
                var result = edit();
                // A null result from the chooser leaves the current value in place.
                if (result != null)
                    piedit.EditValue = result;
            };
            return item;
        }

        RepositoryItem IRepositoryItemCreator.CreateItem(object instance, Type dataType, IEditingContext context)
        {
            // The instance is cast to a report Parameter, so any other instance throws
            // InvalidCastException.
            return CreateRepositoryItem((DevExpress.XtraReports.Parameters.Parameter)instance, dataType);
        }
    }
}
