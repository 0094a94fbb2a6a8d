/*
 * Plugs Pilot's own parameter types into the DevExpress report designer. The type list comes from
 * the parameter provider, editors come from ParametersRepositoryItemCreator, and ReportSerializer
 * turns parameter values into strings and back. ReportExtension registers an instance under the
 * PilotReportContext name, which saved reports are associated with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Pilot.Reports;
using Welletec.Pilot.SDK.Reports;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraReports.Extensions;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;


namespace Welletec.Pilot.EnterpriseFeatures.Reports.Designer
{
	public class ReportParametersExtension : ReportDesignExtension
	{
		private readonly ParametersRepositoryItemCreator _repositoryItemCreator;
		private readonly IReportParameterProvider _reportParameterProvider;
		private readonly ReportSerializer _serializer;

		public ReportParametersExtension(ParametersRepositoryItemCreator repositoryItemCreator, IReportParameterProvider reportParameterProvider, ReportSerializer serializer)
		{
			_repositoryItemCreator = repositoryItemCreator;
			_reportParameterProvider = reportParameterProvider;
			_serializer = serializer;
		}

		public override void AddParameterTypes(IDictionary<Type, string> dictionary)
		{
			base.AddParameterTypes(dictionary);

			// Added after the base entries, so a provider type that already has a title gets the
			// provider's title. Among provider entries with the same Type, the last one wins.
			foreach (var type in _reportParameterProvider.GetReportParameters())
			{
				dictionary[type.Type] = type.Title;
			}
		}

		public override Type[] GetEditableDataTypes()
		{
			// The base implementation is not consulted; only provider types are returned.
			return _reportParameterProvider.GetReportParameters().Select(x => x.Type).ToArray();
		}

		protected override RepositoryItem CreateRepositoryItem(Parameter parameter, Type dataType, XtraReport report)
		{
			// The report argument is not used; the editor depends only on the parameter and its
			// data type.
			return _repositoryItemCreator.CreateRepositoryItem(parameter, dataType);
		}

		protected override bool CanSerialize(object data)
		{
			return _serializer.CanSerialize(data);
		}

		protected override string SerializeData(object data, XtraReport report)
		{
			return _serializer.SerializeData(data);
		}

		protected override bool CanDeserialize(string value, string typeName)
		{
			return _serializer.CanDeserialize(value, typeName);
		}

		protected override object DeserializeData(string value, string typeName, XtraReport report)
		{
			return _serializer.DeserializeData(value, typeName);
		}
	}
}
