/*
 * Registers two things under one context name: the serializer, with DevExpress's
 * SerializationService, and the repository item creator for every parameter type the provider
 * lists.
 */
using System;
using System.Linq;
using DevExpress.XtraReports.Native;
using Welletec.Pilot.SDK.Reports;

namespace Welletec.Pilot.Pilot.Reports
{
	public static class ParametersRegistrator
	{
		public static void Register(ParametersRepositoryItemCreator repositoryItemCreator, IReportParameterProvider reportParameterProvider, ReportSerializer serializer, string contextName)
		{
			SerializationService.RegisterSerializer(contextName, serializer);

			var serializableTypes = reportParameterProvider.GetReportParameters();
			// A type listed twice is registered twice.
			foreach (var type in serializableTypes.Select(x => x.Type))
				DataEditorService.RegisterRepositoryItemCreator(contextName, type, repositoryItemCreator);
		}
	}
}
