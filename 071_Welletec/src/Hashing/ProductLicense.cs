/*
 * Limits a license to the product codes of a License record and keeps its expiry date. Initialize
 * sets the expiry, code set and storage, so it must run before CheckProductAsync or
 * GetProductCodes use ProductCodes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.LicenseCoreShared;

namespace Hashing
{
	internal abstract class ProductLicense : LicenseBase
	{
		internal const int NotFound = -1;

		protected System.Collections.Generic.HashSet<int> ProductCodes;

		protected DateTime CurrentDate;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private DateTime validTo;

		[System.Runtime.CompilerServices.SpecialName]
		public override DateTime GetValidTo()
		{
			return validTo;
		}

		[System.Runtime.CompilerServices.SpecialName]
		protected override void SetValidTo(DateTime e)
		{
			validTo = e;
		}

		protected ProductLicense(LicenseData e, bool f, ILicenseStorage g)
			: base(e, f, g)
		{
		}

		/// <inheritdoc />
		public async override Task<int> CheckProductAsync(int e)
		{
			// A code outside the set returns -1, the NotFound value, without calling the base
			// check.
			if (!ProductCodes.Contains(e))
			{
				return -1;
			}
			return await base.CheckProductAsync(e);
		}

		public override System.Collections.Generic.List<int> GetProductCodes()
		{
			return ProductCodes.ToList();
		}

		protected void Initialize(License e, ILicenseStorage f)
		{
			SetValidTo(e.ValidTo);
			// Skipped when jb is already true or the license is temporary; otherwise a CurrentDate
			// later than ValidTo sets jb true.
			if (!jb && !e.IsTemporary)
			{
				jb = CurrentDate.CompareTo(GetValidTo()) > 0;
			}
			// Repeated license codes collapse into one entry.
			ProductCodes = new System.Collections.Generic.HashSet<int>(e.Products.Select((Product i) => i.LicenseCode));
			// A null storage argument falls back to a new LicenseStorage.
			ja = f ?? new LicenseStorage();
		}
	}
}
