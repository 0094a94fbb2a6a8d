/*
 * Declares ProgressRing as a CoolProgressBar subclass that adds no members.
 */
namespace Welletec.Pilot.Theme.Controls
{
    public class ProgressRing : CoolProgressBar
    {
    }
}
