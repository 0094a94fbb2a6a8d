/*
 * Notified with an id once a signing completes.
 */
using System;

namespace Welletec.Pilot.XpsRender.Signatures
{
	public interface ISigningCompletedListener
	{
		void OnSigningCompleted(Guid id);
	}
}
