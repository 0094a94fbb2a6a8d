/*
 * Contract for pushing changesets of several kinds, and named custom byte-payload notifications,
 * to listeners of one named database.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server.Api
{
    public interface IBulkCallback
    {
        /// <summary>
        /// Only this overload and the search-result one also receive the sending IServerCallback.
        /// </summary>
        void NotifyChangeset(string database, DChangeset changeset, IServerCallback sender);

        void NotifyChangeset(string database, PersonChangeset changeset);

        void NotifyChangeset(string database, OrganisationUnitChangeset changeset);

        void NotifyChangeset(string database, DMetadataChangeset changeset);

        void NotifyChangeset(string database, DSearchResult changeset, IServerCallback sender);

        /// <summary>
        /// tokenFilter decides per token string whether it matches; data is opaque bytes.
        /// </summary>
        void NotifyCustomNotification(string database, string name, System.Predicate<string> tokenFilter, byte[] data);
    }
}
