/*
 * Toolbar input item builder that adds an optional total count, which is nullable so it can be
 * left unset, and a foreground brush.
 */
using System.Windows.Media;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.VisualElements.Tools.Toolbars
{
	public interface IToolbarInputItemBuilder : IToolbarButtonItemBuilder
	{
		IToolbarInputItemBuilder WithTotalCount(int? totalCount);
		IToolbarInputItemBuilder WithForeground(Brush foreground);
	}
}
