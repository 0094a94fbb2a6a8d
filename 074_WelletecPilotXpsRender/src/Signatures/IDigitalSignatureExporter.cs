/*
 * Reads the digital signatures contained in an XPS stream into a list.
 */
using Welletec.Pilot.XpsRender.Tools;
using System.Collections.Generic;
using System.IO;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.External;

namespace Welletec.Pilot.XpsRender.Signatures
{
	public interface IDigitalSignatureExporter
	{
		List<DigitalSignature> ExportFromXps(Stream mXpStream);
	}
}
