using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Welletec.Pilot.XpsRender.Controls;

namespace Welletec.Pilot.XpsRender.Controls
{
	/// <summary>
	/// Логика взаимодействия для TileLayoutPanel.xaml
	/// </summary>
	public partial class TileLayoutCollection: UserControl
	{
	}
}
