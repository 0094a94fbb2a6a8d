/*
 * Turns packages and XPS signatures into display parameters, and signs for a set of display
 * entries with a certificate, returning the resulting collection.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.XpsRender.Tools;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Packaging;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.External;

namespace Welletec.Pilot.XpsRender.Signatures
{
	public interface IXpsSignatureSettings
	{
		Collection<SignatureDisplayParams> GetSignatureDisplayParams(Package package);
		/// <summary>
		/// Pairs an XPS signature with its request record to build a single display entry.
		/// </summary>
		SignatureDisplayParams CreateNewSignatureDisplayParam(XpsDigitalSignature signature, DSignatureRequest request);

		/// <summary>
		/// The actualizeSignatures flag is passed to the implementation together with the context
		/// and certificate.
		/// </summary>
		Collection<SignatureDisplayParams> SignAs(IReadOnlyList<SignatureDisplayParams> signatureDisplayParams, DocumentContext context, X509Certificate2 certificate, bool actualizeSignatures);

		ISignatureProxy Proxy { get; }
	}

	
	
}
