/*
 * Declares two read-only boolean flags for implementations to expose and callers to query.
 */
using Welletec.Pilot.Core;

namespace Welletec.Pilot.ClientCore
{
	public interface IFeatureService
	{
		#region Properties

		bool IsEnterprise { get; }

		bool IsThreeDStorage { get; }
		#endregion


	}
}
