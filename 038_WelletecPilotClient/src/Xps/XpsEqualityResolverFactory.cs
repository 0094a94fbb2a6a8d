/*
 * Creates an XpsEqualityResolver for a source and destination stream pair, and gets a modifier by
 * delegating to the given repository's NewModifier.
 */
using System.IO;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Client.Xps;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Client.Xps {

	public class XpsEqualityResolverFactory : IXpsEqualityResolverFactory 	{
			public IXpsEqualityResolver GetXpsEqualityResolver(Stream xpsStreamSource, Stream xpsStreamDest) {
			    return new XpsEqualityResolver(xpsStreamSource, xpsStreamDest);
			}

			public IModifier GetModifier(IProjectionsRepository repository) {
				return repository.NewModifier();
			}
	}
}//namespace
