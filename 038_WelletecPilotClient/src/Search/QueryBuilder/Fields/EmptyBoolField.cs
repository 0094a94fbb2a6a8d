/*
 * Bool field whose Be and Exists both return the shared empty term, so query builders add no
 * clause for it.
 */
namespace Welletec.Pilot.Client.Search.QueryBuilder.Fields
{
	internal class EmptyBoolField : BoolField
	{
		public override ISearchTerm Be(bool value)
		{
			return EmptySearchTerm.Instanse;
		}

		public override ISearchTerm Exists()
		{
			return EmptySearchTerm.Instanse;
		}
	}
}
