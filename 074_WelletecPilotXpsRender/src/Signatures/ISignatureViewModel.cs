/*
 * View model for the signature list. It reports signed and request state, tracks and checks
 * selected signatures, shows a certificate, sorts the list and prepares a stream for signing.
 * Filtering comes from IFilteredViewModel.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.XpsRender.Tools;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Input;

namespace Welletec.Pilot.XpsRender.Signatures
{
	public interface ISignatureViewModel: IFilteredViewModel
	{
        bool IsSigned { get; }
        bool HasRequests { get; }
        
		/// <summary>
		/// Read-only state is read through this method and changed through SetIsReadOnly, since no
		/// property setter exists.
		/// </summary>
		bool IsReadOnly();

		IReadOnlyList<SignatureDisplayParams> SelectedSignatures { get; }
		ICommand ShowSelectedCertificateCommand { get; }


		void OnSignatureCheckBoxClicked();
		void ReadAndCheckSignatures();
		void CreateStreamForSigning(DocumentContext context);
		void SelectionChanged(IReadOnlyList<SignatureDisplayParams> selectedItems);
		void CheckSelectedSignatures();
		/// <summary>
		/// Guard for ShowSelectedCertificate; check it before showing the certificate.
		/// </summary>
		bool CanShowSelectedCertificate();
		void ShowSelectedCertificate();

        SortStateS SortState { get; set; }
        ICommand SortCommand { get; }

        void SetActual(bool isActual);
        void Clear();
        void SetIsReadOnly(bool readOnly);
    }
}
