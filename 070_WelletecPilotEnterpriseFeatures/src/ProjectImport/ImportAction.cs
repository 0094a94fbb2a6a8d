/*
 * Enumerates the import actions that can be assigned to an item.
 */
namespace Welletec.Pilot.EnterpriseFeatures.ProjectImport
{
	public enum ImportAction
	{
		Create,
		CreateEmpty,
		CompareXps,
		AnyFiles,
		NotSupported,
		Shortcut
	}
}
