/*
 * Supplies report parameter editors for organisation units and Pilot objects. CreateRepositoryItem
 * picks a button editor by data type and by whether the parameter takes several values. Clicking
 * the button opens a selection dialog and maps the chosen ids through the report context to report
 * values. Those values become the editor value unless the dialog returned nothing. Each editor
 * displays its value through a custom formatter that builds titles and joins several with commas.
 */
namespace Welletec.Pilot.Pilot.Reports
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Generic;
    using System.Linq;
    using Client;
    using ClientCore;
    using Client.Services;
    using Common;
    using DevExpress.Utils;
    using DevExpress.Utils.Editors;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Controls;
    using DevExpress.XtraEditors.Repository;
    using DevExpress.XtraReports.Native;
    using DevExpress.XtraReports.Parameters;
    using DevExpress.XtraReports.UI;
    using ProjectionsRepository;
    using VisualElements.Dialogs;
    using DialogOptions = Welletec.Pilot.Controls.Dialogs.DialogService.DialogOptions;
    using OrganisationUtils = Welletec.Pilot.Core.OrganisationUtils;

    public class ParametersRepositoryItemCreator : IRepositoryItemCreator
    {
        /// <summary>
        /// The keys decide which types ParametersRegistrator binds this creator to; the strings are
        /// display names for those types.
        /// </summary>
        private readonly ReadOnlyDictionary<Type, string> _registeredTypes = new ReadOnlyDictionary<Type, string>(new Dictionary<System.Type, string>
        {
            {typeof (ROrganisationUnit), "Pilot Organisation Unit"},
            {typeof (RObject), "Pilot Object"}
        });

        public ReadOnlyDictionary<Type, string> RegisteredTypes => _registeredTypes;

        /// <summary>
        /// Any data type other than the two registered ones gets null.
        /// </summary>
        public RepositoryItem CreateRepositoryItem(Parameter parameter, Type dataType, XtraReport report)
        {
            if(dataType == typeof(ROrganisationUnit))
            {
                if(!parameter.MultiValue)
                    return CreateButtonEdit(ChooseOrganisationUnit, new OrganisationUnitFormatProvider());
                return CreateButtonEdit(ChooseMultiOrganisationUnits, new MultiOrganisationUnitFormatProvider());
            }

            if(dataType == typeof(RObject))
            {
                if(!parameter.MultiValue)
                    return CreateButtonEdit(ChooseObject, new ObjectFormatProvider());
                return CreateButtonEdit(ChooseMultiObjects, new MultiObjectFormatProvider());
            }

            return null;
        }

        RepositoryItem IRepositoryItemCreator.CreateItem(object instance, Type dataType, IEditingContext context)
        {
            // A root component that is not an XtraReport yields a null report.
            return CreateRepositoryItem((Parameter)instance, dataType, context.RootComponent as XtraReport);
        }

        /// <summary>
        /// Typing is disabled, so the value can change only through the button dialog; the
        /// formatter supplies the displayed text.
        /// </summary>
        private RepositoryItemButtonEdit CreateButtonEdit<T>(Func<T> edit, FormatProvider<T> formatter)
        {
            var btn = new RepositoryItemButtonEdit
            {
                DisplayFormat =
                {
                    FormatType = FormatType.Custom,
                    Format = formatter
                },
                TextEditStyle = TextEditStyles.DisableTextEditor
            };

            btn.ButtonClick += (o, e) =>
            {
                var edt = (ButtonEdit)o;
                var value = edit();
                // A null result means nothing was chosen, and the previous value stays.
                if (value == null)
                    return;

                edt.EditValue = value;
            };

            return btn;
        }

        #region choose organisation unit

        private ROrganisationUnit ChooseOrganisationUnit()
        {
            // Takes the first chosen unit; when nothing was chosen, ?[0] short-circuits and the
            // result is null.
            return ChooseOrganisationUnits(false)?[0];
        }

        private ROrganisationUnit[] ChooseMultiOrganisationUnits()
        {
            return ChooseOrganisationUnits(true);
        }

        private ROrganisationUnit[] ChooseOrganisationUnits(bool allowMultiSelect)
        {
            var clientService = ClientDialogsService.Instance;
            // Groups are offered only in multi-select mode.
            var opt = new PositionDialogOption(null,
                VisualElements.Properties.Resources.OkString, allowMultiSelect)
            {
                ShowGroups = allowMultiSelect,
            };

            // Each returned item is passed as an id to GetOrganisationUnit; an empty selection
            // gives null rather than an empty array.
            var ret = clientService.ShowPositionSelectorDialogWithOptions(opt).ToList();
            if (!ret.Any())
                return null;

            var context = ReportContextImplHolder.GetInstance();
            return ret.Select(x => context.GetOrganisationUnit(x)).ToArray();
        }

        private class OrganisationUnitFormatProvider : FormatProvider<ROrganisationUnit>
        {
            protected override string Format(ROrganisationUnit value)
            {
                // The title is built from the unit's source data and the person holding its main
                // position.
                var repo =  ContextWrapper.Instance.GetRepository();
                var orgUnits = repo.GetOrganisationUnits();
                return OrganisationUtils.GetTitle(value.GetSource(), 
                    repo.GetPersonOnOrganisationUnit(value.Id, PersonOnPositionKind.Main));
            }
        }

        private class MultiOrganisationUnitFormatProvider : FormatProvider<ROrganisationUnit[]>
        {
            protected override string Format(ROrganisationUnit[] value)
            {
                // Each unit in the array gets a title the same way as in the single-unit
                // formatter, and the titles are joined with ", ".
                var repository = ContextWrapper.Instance.GetRepository();
                var orgUnits = repository.GetOrganisationUnits();
                return string.Join(", ", value.Select(x => OrganisationUtils.GetTitle(x.GetSource(), repository.GetPersonOnOrganisationUnit(x.Id, PersonOnPositionKind.Main))));
            }
        }

        #endregion

        #region choose object

        private RObject ChooseObject()
        {
            return ChooseObjects(false)?[0];
        }

        private RObject[] ChooseMultiObjects()
        {
            return ChooseObjects(true);
        }

        private RObject[] ChooseObjects(bool allowMultiSelect)
        {
            var clientService = ClientDialogsService.Instance;
            var opt = new DialogOptions(Properties.Resources.ChooseElement,  VisualElements.Properties.Resources.OkString, allowMultiSelect);
            // Only object nodes are kept; if the selection holds none, the result is null, as for
            // an empty selection.
            var ret = clientService.ShowDocumentsSelectorDialog(opt).OfType<IObjectNodeViewModel>().ToList();
            if (!ret.Any())
                return null;

            var context = ReportContextImplHolder.GetInstance();

            return ret.Select(x => context.GetObject(x.Id)).ToArray();
        }

        private class ObjectFormatProvider : FormatProvider<RObject>
        {
            protected override string Format(RObject value) => value.Title;
        }
        
        private class MultiObjectFormatProvider : FormatProvider<RObject[]>
        {
            protected override string Format(RObject[] value) => string.Join(", ", value.Select(x => x.Title).ToArray());
        }

        #endregion
        /// <summary>
        /// Shared base for the four formatters. GetFormat returns the instance itself, so display
        /// formatting reaches Format(string, object, IFormatProvider), which converts the argument
        /// to T and shows empty text for null.
        /// </summary>
        private abstract class FormatProvider<T> : IFormatProvider, ICustomFormatter
        {
            protected abstract string Format(T value);

            public object GetFormat(Type formatType)
            {
                return this;
            }

            public string Format(string format, object arg, System.IFormatProvider formatProvider)
            {
                // The argument must be a T or null; any other type fails this cast.
                var val = (T)arg;
                if (val == null)
                    return string.Empty;

                return Format(val);
            }
        }
    }
}
