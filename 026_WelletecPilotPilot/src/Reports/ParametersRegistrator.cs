/*
 * Registers the serializer and the editor creator under one context name with the reporting
 * library. The creator is bound as the editor for each type listed in its RegisteredTypes.
 */
namespace Welletec.Pilot.Pilot.Reports
{
    using DevExpress.XtraReports.Native;

    public static class ParametersRegistrator
    {
        public static void Register(ParametersRepositoryItemCreator repositoryItemCreator, ReportSerializer serializer, string contextName)
        {
            SerializationService.RegisterSerializer(contextName, serializer);
            foreach(var registeredType in repositoryItemCreator.RegisteredTypes.Keys)
            {
                DataEditorService.RegisterRepositoryItemCreator(contextName,
                    registeredType,
                    repositoryItemCreator);
                
            }
        }
    }
}
