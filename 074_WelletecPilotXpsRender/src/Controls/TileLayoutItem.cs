using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Welletec.Pilot.XpsRender.Controls;
using Welletec.Pilot.XpsRender.TileRender;
using System.Windows.Threading;
using Welletec.Pilot.XpsRender.Printer;
using System.Printing;

using log4net;

using Rect = System.Windows.Rect;

namespace Welletec.Pilot.XpsRender.Controls
{
	/// <summary>
	/// Логика взаимодействия для TileLayoutItem.xaml
	/// </summary>
	public partial class TileLayoutItem : UserControl
	{
	}
}
