/*
 * Maps the position taken from a certificate to the position string to use.
 */
namespace Welletec.Pilot.XpsRender.Signatures
{
	public interface ISignatureTitleOrgUnitProvider
	{
		string GetPosition(string certificatePosition);
	}
}
