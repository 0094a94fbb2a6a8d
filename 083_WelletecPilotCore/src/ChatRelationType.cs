/*
 * Kind of link between a chat and an object: relation or attachment.
 */
namespace Welletec.Pilot.Core
{
    public enum ChatRelationType
    {
        Relation,
        Attach,
    }
}
