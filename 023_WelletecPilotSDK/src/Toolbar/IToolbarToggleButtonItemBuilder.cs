/*
 * Button builder that also sets the toggle's checked state.
 */
namespace Welletec.Pilot.SDK.Toolbar
{
    public interface IToolbarToggleButtonItemBuilder : IToolbarButtonItemBuilder
    {
        IToolbarToggleButtonItemBuilder WithIsChecked(bool value);
    }
}
