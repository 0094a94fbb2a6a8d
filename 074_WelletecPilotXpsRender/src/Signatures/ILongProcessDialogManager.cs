/*
 * Runs an asynchronous operation through a long-process dialog.
 */
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.XpsRender.Signatures
{
	public interface ILongProcessDialogManager
	{
		void ShowLongProcessDialog(Func<Task> func);

	}
}
