using System;
using System.Threading.Tasks;
using log4net;

namespace Welletec.Pilot.XpsRender.Signatures
{
	/// <summary>
	/// Runs the long process without a wait dialog (hosts with no dialog of their own); a failure
	/// is logged.
	/// </summary>
	public class DefaultLongProcessDialogManager : ILongProcessDialogManager
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(DefaultLongProcessDialogManager));

		public void ShowLongProcessDialog(Func<Task> func)
		{
			var task = func();
			task?.ContinueWith(t => Logger.Error("The long process failed", t.Exception), TaskContinuationOptions.OnlyOnFaulted);
		}
	}
}
