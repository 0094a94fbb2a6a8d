/*
 * Separates direct navigation from back and next navigation.
 */
namespace Welletec.Pilot.Client.Controls
{
    public enum NavigationType
    {
        NavigateDirectly,
        BackNextNavigation
    }
}
