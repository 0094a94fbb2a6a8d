using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.XpsRender.Decorator;
using System.Windows.Controls.Primitives;
using Welletec.Pilot.XpsRender.Controls;
using Welletec.Pilot.Visuals.Info;

namespace Welletec.Pilot.XpsRender.Controls
{
	/// <summary>
	/// Логика взаимодействия для TileLayoutPanel.xaml
	/// </summary>
	public partial class TileLayoutCollection: UserControl
	{
	}
}
