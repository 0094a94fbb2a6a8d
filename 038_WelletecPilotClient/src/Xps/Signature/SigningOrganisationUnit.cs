/*
 * Immutable pairing of a position id with a role string, both set only by the constructor.
 */
namespace Welletec.Pilot.Client.Xps.Signature
{
    public class SigningOrganisationUnit
    {
        public int PositionId { get; private set; }
        public string Role { get; private set; }

        public SigningOrganisationUnit(int positionId, string role)
        {
            PositionId = positionId;
            Role = role;
        }
    }
}
