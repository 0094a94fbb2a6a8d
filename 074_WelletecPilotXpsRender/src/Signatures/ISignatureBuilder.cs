/*
 * Loads and checks a document's signatures, skipping the ids in skipChecking and passing each
 * check to the listener. FullCount and LoadedCount track progress.
 */
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.Tools;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.XpsRender.Signatures
{
	public interface ISignatureBuilder : IDisposable
	{
		void Load(DocumentContext documentContext, HashSet<Guid> skipChecking, ISignatureCheсkedListener signatureCheсkedListener);
		bool IsCorrectObject();
		int FullCount { get; }
		int LoadedCount { get; }
        Guid DocumentId { get; }
		void CreateContextForSigning(DocumentContext context);
	}
}
