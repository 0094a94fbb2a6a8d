/*
 * Declares a contract exposing a type's icon as bytes and its display title.
 */
namespace Welletec.Pilot.ClientCore.ObjectCard.Controls
{
    public interface ITypeIconProvider
    {
        byte[] TypeIcon { get; }
        string TypeTitle { get; }
    }
}
