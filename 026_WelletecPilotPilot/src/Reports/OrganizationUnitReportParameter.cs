/*
 * Lets a report take a Pilot organisation unit as a parameter. Choose opens the position selector
 * dialog and maps the picked ids to ROrganisationUnit wrappers from the shared report context. The
 * nested format providers turn one or many units into display text, and SerializeData and
 * DeserializeData round-trip a single unit through its integer Id. Both the chooser and the
 * deserializer resolve units through ReportContextImplHolder, so they see the metadata loaded in
 * that shared instance.
 */
using System;
using Welletec.Pilot.Client;
using Welletec.Pilot.Client.Services;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.VisualElements.Properties;
using Welletec.Pilot.SDK.Reports;
using System.Linq;
using OrganisationUtils = Welletec.Pilot.Core.OrganisationUtils;

namespace Welletec.Pilot.Pilot.Reports
{
    class OrganizationUnitReportParameter : IReportParameter
    {
        public Type Type => typeof(ROrganisationUnit);
        public string Title => "Pilot Organisation Unit";
        /// <summary>
        /// For a single value it returns the first selected unit, or null when the dialog yields
        /// nothing. For many values it returns the whole array, which is also null on an empty
        /// selection.
        /// </summary>
        public object Choose(bool multiValue)
        {
            if (!multiValue)
                return ChooseOrganisationUnits(false)?[0];

            return ChooseOrganisationUnits(true);
        }

        public IFormatProvider GetFormatProvider(bool multiValue)
        {
            if (!multiValue)
                return new OrganisationUnitFormatProvider();

            return new MultiOrganisationUnitFormatProvider();
        }

        public bool CanSerialize(object data)
        {
            return data is ROrganisationUnit;
        }

        /// <summary>
        /// A null unit is written as "-1", which DeserializeData turns back into null; a unit with
        /// Id 42 is written as "42".
        /// </summary>
        public string SerializeData(object data)
        {
            var org = (ROrganisationUnit) data;
            if (org == null)
                return "-1";

            return org.Id.ToString();
        }

        public bool CanDeserialize(string value, string typeName)
        {
            return typeof(ROrganisationUnit).FullName == typeName;
        }

        /// <summary>
        /// Text that is not an integer yields null, and "-1" yields null. Any other id, such as
        /// "42", is looked up in the shared context, which returns null when no unit has that id.
        /// The type name is not checked here; CanDeserialize does that.
        /// </summary>
        public object DeserializeData(string value, string typeName)
        {
            int id;
            if (int.TryParse(value, out id))
            {
                return id == -1 ? null : ReportContextImplHolder.GetInstance().GetOrganisationUnit(id);
            }

            return null;
        }

        private ROrganisationUnit[] ChooseOrganisationUnits(bool allowMultiSelect)
        {
            var dlgSvc = ClientDialogsService.Instance;
            // Groups are shown in the dialog only when several units may be chosen.
            var option = new PositionDialogOption(null, Resources.OkString, allowMultiSelect)
                             {
                                 ShowGroups = allowMultiSelect,
                             };
            var result = dlgSvc.ShowPositionSelectorDialogWithOptions(option).ToList();
            // An empty selection becomes null rather than an empty array, which Choose relies on
            // before indexing the first element.
            if (!result.Any()) return null;

            var context = ReportContextImplHolder.GetInstance();
            return result.Select(x => context.GetOrganisationUnit(x)).ToArray();
        }


        private class OrganisationUnitFormatProvider : FormatProvider<ROrganisationUnit>
        {
            protected override string Format(ROrganisationUnit value)
            {
                var repository = ContextWrapper.Instance.GetRepository();
                var units = repository.GetOrganisationUnits();
                // The title is built from the unit's source data together with the person the
                // repository places on that unit.
                return OrganisationUtils.GetTitle(value.GetSource(), repository.GetPersonOnOrganisationUnit(value.Id));
            }
        }

        private class MultiOrganisationUnitFormatProvider : FormatProvider<ROrganisationUnit[]>
        {
            protected override string Format(ROrganisationUnit[] value)
            {
                var repository = ContextWrapper.Instance.GetRepository();
                var orgUnits = repository.GetOrganisationUnits();
                // Each unit is formatted as in the single-unit provider, and the titles are joined
                // with ", ".
                return string.Join(", ", value.Select(x => OrganisationUtils.GetTitle(x.GetSource(), repository.GetPersonOnOrganisationUnit(x.Id))));
            }
        }
    }
}
