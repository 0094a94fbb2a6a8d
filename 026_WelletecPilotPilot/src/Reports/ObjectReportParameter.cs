/*
 * Report parameter for choosing Pilot objects. It offers a document selector dialog and formats
 * the chosen objects by title. It serialises a single object as its Id string, and deserialisation
 * looks the object up again through the report context.
 */
using System;
using System.Linq;
using Welletec.Pilot.Client.Services;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK.Reports;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.VisualElements.Properties;
using DialogOptions = Welletec.Pilot.Controls.Dialogs.DialogService.DialogOptions;

namespace Welletec.Pilot.Pilot.Reports
{
    class ObjectReportParameter : IReportParameter
    {
        private class ObjectFormatProvider : FormatProvider<RObject>
        {
            protected override string Format(RObject value)
            {
                return value.Title;
            }
        }

        private class MultiObjectFormatProvider : FormatProvider<RObject[]>
        {
            protected override string Format(RObject[] value)
            {
                // Titles are joined with a comma and space, e.g. two objects titled A and B give
                // "A, B".
                return string.Join(", ", value.Select(x => x.Title).ToArray());
            }
        }

        public Type Type
        {
            get { return typeof(RObject); }
        }

        public string Title
        {
            get { return "Pilot Object"; }
        }

        /// <summary>
        /// Multi-value returns the whole array; single-value returns its first element. Both give
        /// null when nothing is selected.
        /// </summary>
        public object Choose(bool multiValue)
        {
            return multiValue ? ChooseObjects(true) : ChooseObjects(false)?[0];
        }

        public IFormatProvider GetFormatProvider(bool multiValue)
        {
            return multiValue ? new MultiObjectFormatProvider() : new ObjectFormatProvider();
        }

        /// <summary>
        /// Only a single RObject passes this check; an array of objects does not.
        /// </summary>
        public bool CanSerialize(object data)
        {
            var rObject = data as RObject;
            return rObject != null;
        }

        /// <summary>
        /// A null object serialises as Guid.Empty, which DeserializeData maps back to null.
        /// </summary>
        public string SerializeData(object data)
        {
            var reportObject = (RObject) data;
            return (reportObject?.Id ?? Guid.Empty).ToString();
        }

        public bool CanDeserialize(string value, string typeName)
        {
            return typeof (RObject).FullName == typeName;
        }

        /// <summary>
        /// Returns null for unparsable text, Guid.Empty, an id the context cannot find, an object
        /// whose source is not Loaded, or a deleted object.
        /// </summary>
        public object DeserializeData(string value, string typeName)
        {
            if (Guid.TryParse(value, out Guid objectId))
            {
                if (objectId == Guid.Empty)
                    return null;

                var result = ReportContextImplHolder.GetInstance().GetObject(objectId);
                if (result == null || result.GetSource().DataState != DataState.Loaded || result.IsDeleted)
                    return null;
                return result;
            }
            return null;
        }

        /// <summary>
        /// Selected nodes that are not IObjectNodeViewModel are dropped. An empty remainder gives
        /// null rather than an empty array, and each remaining id is looked up in the report
        /// context.
        /// </summary>
        private RObject[] ChooseObjects(bool allowMultiSelect)
        {
            var dialogService = ClientDialogsService.Instance;
            var options = new DialogOptions(Properties.Resources.ChooseElement, Resources.OkString, allowMultiSelect);
            var selectedObjs = 
                dialogService.ShowDocumentsSelectorDialog(options)
                    .OfType<IObjectNodeViewModel>().ToList();
            if (!selectedObjs.Any())
                return null;

            var context = ReportContextImplHolder.GetInstance();
            return selectedObjs.Select(x => context.GetObject(x.Id)).ToArray();
        }
    }
}
