/*
 * Gives IClock the real current UTC time.
 */
using System;

namespace Welletec.Pilot.Server
{
	public class SystemClock : IClock
	{
		public DateTime UtcNow => DateTime.UtcNow;
	}
}
