/*
 * Summarizes imported signature verification results for a status dialog: it counts all results
 * and those whose status is HashChecked, exposes the results through a collection view, and offers
 * an OK command that closes the view with true. The OK command and the continue button are
 * available only when at least one result passed the hash check, and all counts are fixed at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.VisualElements.Tools;
using Lucene.Net.Util;
using Microsoft.Practices.Prism.Commands;
using SignatureVerificationStatus = Welletec.Pilot.SDK.Signature.SignatureVerificationStatus;

namespace Welletec.Pilot.XpsRender.Signatures.Dialogs
{
  class ImportedSignatureStatusViewModel : PropertyChangedBase
  {
    public ObservableCollection<SignatureVerificationResult> ParseSignatures { get; } = new ObservableCollection<SignatureVerificationResult>();
    public CollectionViewSource ParsedSignaturesCollection { get; }
    public ICommand OkCommand { get; }

    public int LoadedSignaturesCount { get; }
    public int SuccessParsedCount { get; }
    public bool IsContinueButtonVisible { get; }

    public ImportedSignatureStatusViewModel(List<SignatureVerificationResult> parsedSignatures)
    {
      // For three results of which two are HashChecked, SuccessParsedCount is 2 and
      // LoadedSignaturesCount is 3, so the continue button shows.
      SuccessParsedCount = parsedSignatures.Count(x => x.SignatureVerificationStatus == SignatureVerificationStatus.HashChecked);
      LoadedSignaturesCount = parsedSignatures.Count();

      IsContinueButtonVisible = SuccessParsedCount > 0;

      OkCommand = new DelegateCommand(OkCommandPressed, () => IsContinueButtonVisible);

      ParseSignatures.AddRange(parsedSignatures);

      ParsedSignaturesCollection = new CollectionViewSource { Source = ParseSignatures };
    }

    private void OkCommandPressed()
    {
      CloseView(true);
    }
  }
}
