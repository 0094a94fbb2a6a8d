namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
}
