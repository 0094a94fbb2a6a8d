/*
 * Declares setting and clearing an autofill value keyed by attribute name.
 */
namespace Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook
{
	public interface IObjectCardAutoFill
	{
		void SetAutoFillValue(string attributeName, object value);

        void ClearAutoFillValue(string attribute);
	}
}
