namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
}
