using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.DataClasses
{
    public static class INFileExtensions
    {
        /// <summary>
        /// Compares like DFile.Equals but leaves out the signature requests, so a file that only
        /// gained or lost signatures still counts as the same. A never-read injected-files list and
        /// an empty one count as equal here. The lists are not created by the comparison.
        /// </summary>
        public static bool EqualsWithoutSignatures(this INFile file, INFile other)
        {
            if (ReferenceEquals(file, other)) return true;
            if (file == null || other == null) return false;

            var left = file.Dto;
            var right = other.Dto;
            if (!string.Equals(left.Name, right.Name)) return false;
            if (!Equals(left.Body, right.Body)) return false;
            var leftInjected = left.HasInjections ? left.InjectedFiles : (IEnumerable<Guid>)Array.Empty<Guid>();
            var rightInjected = right.HasInjections ? right.InjectedFiles : (IEnumerable<Guid>)Array.Empty<Guid>();
            if (!leftInjected.SequenceEqual(rightInjected)) return false;
            if (left.CreatorId != right.CreatorId) return false;
            if (left.IsDeleted != right.IsDeleted) return false;
            if (left.StateId != right.StateId) return false;
            return true;
        }
    }
}
