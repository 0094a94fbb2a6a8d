/*
 * Computes signing status from a document's signature requests. It reports whether the given
 * positions still need to sign the displayed file or have already signed it, and gives a coarse
 * AgreementProgress bucket over all requests. It also returns a rounded percentage with a needSign
 * flag, taken from the first XPS-like file. Each method reads the request list of a single file
 * and returns a neutral value when no such file is found.
 */
using Welletec.Pilot.ProjectionsRepository;
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.TasksNext.Agreement;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Signature
{
    internal class SignatureProgressCalculator
    {
        public static SigningProgressKind GetProgressKind(IObject @object, IEnumerable<int> positionIds)
        {
            return GetProgressKind(@object.ActualFileSnapshot.Files, positionIds);
        }

        public static SigningProgressKind GetProgressKind(IReadOnlyList<INFile> files, IEnumerable<int> positionIds)
        {
            var ids = positionIds.ToArray();
            var displayedFile = FileExtensionHelper.GetDisplayedFile(files);
            // Without a displayed file there is nothing to sign, so the kind is None.
            if (displayedFile == null) 
                return SigningProgressKind.None;

            // The first request for any of the positions decides the result:
            // ContainsCurrenUserSign if it has any sign, otherwise RequireCurrentUserSign. Later
            // requests for the same positions are not examined.
            foreach (INSignatureRequest request in displayedFile.SignatureRequests)
            {
                if (ids.Contains(request.PositionId))
                    return request.Signs.Any() ? SigningProgressKind.ContainsCurrenUserSign : SigningProgressKind.RequireCurrentUserSign;
            }

            return SigningProgressKind.None;
        }

        public static AgreementProgress CalculateProcess(IObject @object, IEnumerable<int> positionIds)
        {
            return CalculateProcess(@object.ActualFileSnapshot.Files);
        }

        public static AgreementProgress CalculateProcess(IReadOnlyList<INFile> files)
        {
            var displayedFile = FileExtensionHelper.GetDisplayedFile(files);

            if (displayedFile == null || !displayedFile.SignatureRequests.Any())
                return AgreementProgress.DoNotShow;

            var totalCount = displayedFile.SignatureRequests.Count;
            var signedCount =
                displayedFile.SignatureRequests.Count(signature => signature.IsSigned());
            // The percent is truncated, then a nonzero signed count is raised to at least 1. For 1
            // of 200 the value 0.5 truncates to 0 and is raised to 1, giving Third. 2 of 3 gives
            // 66 and TwoThird; 3 of 3 gives Complete.
            var actualPercent = (int) (signedCount / (double) totalCount * 100);
            actualPercent = (actualPercent == 0) ? signedCount != 0 ? 1 : 0 : actualPercent;
            if (actualPercent == 0) return AgreementProgress.None;
            if (actualPercent < 66) return AgreementProgress.Third;
            if (actualPercent < 100) return AgreementProgress.TwoThird;

            return AgreementProgress.Complete;
        }

        public static double CalculateProcess(IObject @object, IEnumerable<int> positionIds, out bool needSign)
        {
            needSign = false;
            var ids = positionIds.ToArray();
            var xps = @object.ActualFileSnapshot.Files.FirstOrDefault(f => f.Name.IsXpsAlike());
            if (xps == null) return 0;

            int totalCount = xps.SignatureRequests.Count;
            var signedCount = 0;

            // A request counts as signed when it has any sign. An unsigned request for one of the
            // positions sets needSign.
            foreach (INSignatureRequest req in xps.SignatureRequests)
            {
                if (req.Signs.Any())
                    signedCount++;
                else if (ids.Contains(req.PositionId))
                    needSign = true;
            }

            // With no requests the progress is 0.
            if (totalCount == 0) return 0;
            // Math.Round rounds halves to even, so 1 of 8 (12.5) gives 12 and 3 of 8 (37.5) gives
            // 38.
            return Math.Round(signedCount / (double) totalCount * 100);
        }
    }
}
