/*
 * Creates signature requests, through a dialog or for the current person in a role, and attaches
 * an imported signature to an object's file.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ClientCore.Signature;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.XpsRender.Signatures
{
	public interface ISignatureRequestManager
	{
		Task ShowDialogAndAddSignatureRequests();
		Task< INSignatureRequest> AddSignatureRequestsForCurrentPersonAsync(string role, Guid signatureRequestId);
        void AttachSignatureToFile(Guid objId, Guid fileId, ImportedSignature importedSignature);
    }
}
