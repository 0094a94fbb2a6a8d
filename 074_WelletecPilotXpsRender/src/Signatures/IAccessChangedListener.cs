/*
 * Callback used to make a listener re-evaluate access.
 */
namespace Welletec.Pilot.XpsRender.Signatures
{
	public interface IAccessChangedListener
	{
		void InvalidateAccess();
	}
}
