/*
 * Keeps consumed-license records in memory, with one LicenseStorageInternal per license id. That
 * storage is created on the first consume for the id and kept afterwards. Release and query
 * methods never create one: for an unknown id they return false, an empty list or zero. Each
 * method finishes synchronously and wraps its result in an already-completed Task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.JsonConverter;

namespace Welletec.Pilot.LicenseCoreShared
{
	public class LicenseStorage : ILicenseStorage
	{
		private readonly int _maxLicenses;
		private readonly Type _licenseKind;

		/// <summary>
		/// A maximum of -1 never equals a count, so storage built this way has no consumption cap.
		/// </summary>
		public LicenseStorage() : this(-1, typeof(LicenseStorage))
		{
		}

		private readonly Dictionary<Guid, LicenseStorageInternal> _internalStorageByLicenseId =
			new Dictionary<Guid, LicenseStorageInternal>();

		public LicenseStorage(int maxLicenses, Type licenseKind)
		{
			_maxLicenses = maxLicenses;
			_licenseKind = licenseKind;
		}

		/// <summary>
		/// The per-id storage is stored before delegating, so it remains even when ConsumeLicense
		/// throws on the cap.
		/// </summary>
		public Task<(List<UserSession>, bool)> ConsumeLicenseAsync(Guid licenseId, UserSession session,
			Action consumingRule = null)
		{
			if (!_internalStorageByLicenseId.TryGetValue(licenseId, out var result))
			{
				result = new LicenseStorageInternal(_maxLicenses, _licenseKind);
				_internalStorageByLicenseId[licenseId] = result;
			}

			return Task.FromResult(result.ConsumeLicense(session, consumingRule));
		}

		/// <summary>
		/// The license type narrows which of the session's consumed licenses gets released.
		/// </summary>
		public Task<bool> ReleaseLicenseAsync(Guid sessionId, int licenseType, Guid licenseId)
		{
			if(_internalStorageByLicenseId.TryGetValue(licenseId, out var internalStorage))
				return Task.FromResult(internalStorage.ReleaseLicense(sessionId, licenseType));
			return Task.FromResult(false);
		}

		public Task<List<ConsumedLicense>> GetConsumedLicensesAsync(int licenseType, Guid licenseId)
		{
			return Task.FromResult(_internalStorageByLicenseId.TryGetValue(licenseId, out var result)
				? result.GetConsumedLicenses(licenseType)
				: new List<ConsumedLicense>());
		}

		/// <summary>
		/// Counts by building the filtered list and taking its Count.
		/// </summary>
		public async Task<int> GetConsumedLicensesCountAsync(int licenseType, Guid licenseId)
		{
			var licenses = await GetConsumedLicensesAsync(licenseType, licenseId);
			return licenses.Count;
		}

		/// <summary>
		/// When a storage exists for the id, returns that storage's own list for the reservation,
		/// not a copy.
		/// </summary>
		public Task<List<ConsumedLicense>> GetReservedConsumedLicensesAsync(ReservationRule reservationRule)
		{
			return Task.FromResult(_internalStorageByLicenseId.TryGetValue(reservationRule.LicenseId, out var result)
				? result.GetConsumedLicenses(reservationRule.ReservationId)
				: new List<ConsumedLicense>());
		}

		public async Task<int> GetReservedConsumedLicensesCountAsync(ReservationRule reservation)
		{
			var licenses = await GetReservedConsumedLicensesAsync(reservation);
			return licenses.Count;
		}

		public Task<(List<UserSession>, bool)> ConsumeReservedLicenseAsync(UserSession session,
			ReservationRule reservationRule, Action consumingRule)
		{
			if (!_internalStorageByLicenseId.TryGetValue(reservationRule.LicenseId, out var result))
			{
				result = new LicenseStorageInternal(_maxLicenses, _licenseKind);
				_internalStorageByLicenseId[reservationRule.LicenseId] = result;
			}

			return Task.FromResult(result.ConsumeReservedLicense(session, reservationRule, consumingRule));
		}
	}
}
