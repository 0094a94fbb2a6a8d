/*
 * Plugs the parameter editors and the data serialization from ParametersRepositoryItemCreator and
 * ReportSerializer into the DevExpress report designer. The extension itself holds no logic:
 * registered types extend the parameter type list, editors come from the creator, and each
 * serialization hook forwards to the serializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Pilot.Reports;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraReports.Extensions;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace Welletec.Pilot.EnterpriseFeatures.Reports.Designer
{
    public class ReportParametersExtension : ReportDesignExtension 
    {
        private readonly ParametersRepositoryItemCreator _repositoryItemCreator;
        private readonly ReportSerializer _serializer;

        public ReportParametersExtension(ParametersRepositoryItemCreator repositoryItemCreator,
            ReportSerializer serializer)
        {
            _repositoryItemCreator = repositoryItemCreator;
            _serializer = serializer;
        }

        /// <summary>
        /// Base types are added first, so a registered type with the same key replaces the base
        /// display name.
        /// </summary>
        public override void AddParameterTypes(IDictionary<Type, string> dictionary)
        {
            base.AddParameterTypes(dictionary);
            foreach (var type in _repositoryItemCreator.RegisteredTypes)
            {
                dictionary[type.Key] = type.Value;
            }
        }

        /// <summary>
        /// Only the registered types are reported as editable. The base types added above are not
        /// included.
        /// </summary>
        public override Type[] GetEditableDataTypes()
        {
            return _repositoryItemCreator.RegisteredTypes.Keys.ToArray();
        }

        /// <summary>
        /// Editors for parameters of any type, including the base types, are requested from the
        /// creator.
        /// </summary>
        protected override RepositoryItem CreateRepositoryItem(Parameter parameter, Type dataType, XtraReport report)
        {
            return _repositoryItemCreator.CreateRepositoryItem(parameter, dataType, report);
        }

        protected override bool CanSerialize(object data)
        {
            return _serializer.CanSerialize(data);
        }

        protected override string SerializeData(object data, XtraReport report)
        {
            return _serializer.SerializeData(data, report);
        }

        protected override bool CanDeserialize(string value, string typeName)
        {
            return _serializer.CanDeserialize(value, typeName);
        }

        protected override object DeserializeData(string value, string typeName, XtraReport report)
        {
            return _serializer.DeserializeData(value, typeName, report);
        }
    }
}
