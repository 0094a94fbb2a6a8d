/*
 * Records one license taken by a user. Sessions that share a database id, user name and license
 * type count as one consumed license, because equality and hashing use only those three values, so
 * a dictionary keyed by instances merges them. Sessions grows as callers add to it, while
 * ReservationId is fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.LicenseCoreShared
{
	public class ConsumedLicense
	{
		public ConsumedLicense(UserSession userSession, Guid? reservationId = null)
		{
			Sessions = new List<UserSession>() { userSession };
			DatabaseId = userSession.DatabaseId;
			UserName = userSession.UserName;
			LicenseType = userSession.LicenseType;
			ReservationId = reservationId;
		}

		/// <summary>
		/// Takes its identity from the first session and appends the rest in order; an empty list
		/// makes First throw.
		/// </summary>
		public ConsumedLicense(List<UserSession> sessions, Guid? reservationId) : this(sessions.First(), reservationId)
		{
			for (int i = 1; i < sessions.Count; i++)
			{
				Sessions.Add(sessions[i]);
			}
		}

		public List<UserSession> Sessions { get; }
		public Guid DatabaseId { get; }
		public string UserName { get; }
		public int LicenseType { get; }

		public Guid? ReservationId { get; }

		public override bool Equals(object obj)
		{
			if (obj is null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			if (obj.GetType() != GetType())
			{
				return false;
			}

			return Equals((ConsumedLicense)obj);
		}

		/// <summary>
		/// Sessions and ReservationId are left out, so instances with different sessions or
		/// reservations still compare equal.
		/// </summary>
		protected bool Equals(ConsumedLicense other)
		{
			return DatabaseId.Equals(other.DatabaseId) && UserName == other.UserName && LicenseType == other.LicenseType;
		}

		public override int GetHashCode()
		{
			var hashCode = DatabaseId.GetHashCode();
			hashCode = (hashCode * 397) ^ (UserName != null ? UserName.GetHashCode() : 0);
			hashCode = (hashCode * 397) ^ LicenseType;
			return hashCode;
		}
	}
}
