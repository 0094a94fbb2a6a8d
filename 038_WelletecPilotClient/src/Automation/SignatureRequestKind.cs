/*
 * Enum with two signature request kinds: AddRegular and AddVirtual.
 */
namespace Welletec.Pilot.Client.Automation
{
    internal enum SignatureRequestKind
    {
        AddRegular,
        AddVirtual
    }
}
