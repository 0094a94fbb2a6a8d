/*
 * Starts a hide animation and reports its end through Hidden.
 */
using System;
using System.Windows;


namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
	public interface IHidingAnimator
	{
		void Hide();

		event EventHandler Hidden;
	}
}
