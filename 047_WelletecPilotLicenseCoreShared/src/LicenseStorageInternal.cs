/*
 * Tracks, for one license id, which users hold a license and through which sessions. Entries are
 * keyed by ConsumedLicense, so sessions with the same database, user and license type share one
 * entry. Reserved consumption also files entries under their reservation id. Release removes an
 * entry from both dictionaries once its last session goes. The consume methods return a copy of
 * the holder's sessions plus whether anything was added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.JsonConverter;

namespace Welletec.Pilot.LicenseCoreShared
{
	public class LicenseStorageInternal
	{
		private readonly int _maxLicenses;
		private readonly Type _licenseKind;

		private readonly Dictionary<ConsumedLicense, ConsumedLicense> _consumedLicenses =
			new Dictionary<ConsumedLicense, ConsumedLicense>();

		private readonly Dictionary<Guid, List<ConsumedLicense>> _consumedReservedLicensesByReservation =
			new Dictionary<Guid, List<ConsumedLicense>>();

		public LicenseStorageInternal(int maxLicenses, Type licenseKind)
		{
			_maxLicenses = maxLicenses;
			_licenseKind = licenseKind;
		}

		public (List<UserSession>, bool) ConsumeLicense(UserSession session, Action consumingRule = null)
		{
			var anyLicenseAdded = false;
			// The cap is checked against held licenses before looking for an existing holder, so
			// at the limit even a session for a user who already holds one throws. Example: with a
			// cap of 2 and users u1 and u2 holding licenses, a new session for u1 throws too.
			if (_consumedLicenses.Count == _maxLicenses)
			{
				throw new OverflowLicenseCountException(session.LicenseType, _maxLicenses, _licenseKind);
			}

			var newLicense = new ConsumedLicense(session);
			if (!_consumedLicenses.TryGetValue(newLicense, out var license))
			{
				// The rule runs only when a new holder is created, and before it is stored, so an
				// exception from it leaves the dictionary unchanged.
				consumingRule?.Invoke();

				license = newLicense;
				_consumedLicenses.Add(newLicense, newLicense);
				anyLicenseAdded = true;
			}
			else
			{
				// A session already present, judged by UserSession's own equality, is not added
				// again, and the call reports false.
				var any = license.Sessions.Contains(session);
				if (!any)
				{
					license.Sessions.Add(session);
					anyLicenseAdded = true;
				}
			}

			return (license.Sessions.ToList(), anyLicenseAdded);
		}

		public bool ReleaseLicense(Guid sessionId, int licenseType)
		{
			// Copied with ToList because entries are removed from the dictionary inside the loop,
			// and a live Dictionary enumeration would throw on that.
			var keyValuePairs = _consumedLicenses
				.Where(x => x.Value.Sessions.Any(s => s.SessionId == sessionId)).ToList();

			var anyLicenseRemoved = false;
			foreach (var keyValuePair in keyValuePairs)
			{
				var consumedLicense = keyValuePair.Key;
				var value = keyValuePair.Value;

				// Once a session has been removed, the loop stops at the start of the next pass,
				// so each call removes at most one session.
				if (anyLicenseRemoved)
				{
					break;
				}

				var session = value.Sessions.FirstOrDefault(x => x.SessionId == sessionId && x.LicenseType == licenseType);
				if (session != null)
					anyLicenseRemoved = value.Sessions.Remove(session);

				if (value.Sessions.Any()) continue;

				_consumedLicenses.Remove(consumedLicense);

				if (!consumedLicense.ReservationId.HasValue)
				{
					continue;
				}

				var reservationId = consumedLicense.ReservationId.Value;
				if (consumedLicense.ReservationId.HasValue &&
				    _consumedReservedLicensesByReservation.TryGetValue(reservationId, out var licenses))
				{
					licenses.Remove(value);
					if (!licenses.Any())
						_consumedReservedLicensesByReservation.Remove(reservationId);
				}
			}

			return anyLicenseRemoved;
		}

		public List<ConsumedLicense> GetConsumedLicenses(int licenseType)
		{
			return _consumedLicenses
				.Values.Where(x => x.LicenseType == licenseType)
				.ToList();
		}

		public (List<UserSession>, bool) ConsumeReservedLicense(UserSession session, ReservationRule reservationRule,
			Action consumingRule)
		{
			var anyLicenseAdded = false;
			var newLicense = new ConsumedLicense(session, reservationRule.ReservationId);
			if (!_consumedLicenses.TryGetValue(newLicense, out var license))
			{
				// Unlike ConsumeLicense, this path checks no cap and calls consumingRule without a
				// null check, so a rule must be supplied.
				consumingRule.Invoke();

				license = newLicense;
				_consumedLicenses.Add(newLicense, newLicense);
				anyLicenseAdded = true;
				AddReservedLicense(reservationRule, license);
			}
			else
			{
				// A holder created earlier with no reservation, or with another one, is also filed
				// under this reservation; its own ReservationId keeps the value it was created
				// with.
				if (license.ReservationId != reservationRule.ReservationId)
				{
					AddReservedLicense(reservationRule, license);
				}

				var any = license.Sessions.Contains(session);
				if (!any)
				{
					license.Sessions.Add(session);
					anyLicenseAdded = true;
				}
			}

			return (license.Sessions.ToList(), anyLicenseAdded);
		}

		private void AddReservedLicense(ReservationRule reservationRule, ConsumedLicense license)
		{
			// A reservation's list is created the first time that reservation id is used.
			if (!_consumedReservedLicensesByReservation.TryGetValue(reservationRule.ReservationId, out var licenses))
			{
				licenses = new List<ConsumedLicense>();
				_consumedReservedLicensesByReservation[reservationRule.ReservationId] = licenses;
			}

			licenses.Add(license);
		}

		public List<ConsumedLicense> GetConsumedLicenses(Guid reservationId)
		{
			// Returns the stored list itself, so callers see later consumes and releases.
			return _consumedReservedLicensesByReservation.TryGetValue(reservationId, out var licenses)
				? licenses
				: new List<ConsumedLicense>();
		}
	}
}
