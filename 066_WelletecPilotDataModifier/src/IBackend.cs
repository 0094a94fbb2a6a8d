/*
 * Combines the messaging and modifier backends and adds writes and settings. The batch Apply
 * returns a Guid, and its source defaults to Native, its merge policy to Deny and extensionId to
 * null. Person and organisation-unit updates go through separate void Apply overloads. Personal
 * and common settings are read separately and changed through a single ChangeSettings call, and
 * history items are fetched asynchronously by id.
 */
namespace Welletec.Pilot.DataModifier
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Welletec.Pilot.DataClasses;

    public interface IBackend : IMessagesBackend, IModifierBackend
    {
        // не учитывать политики назначения доступа. Все изменения применяются в любом случае
        Guid Apply(
            IEnumerable<INChange> changes,
            ChangesetDataSource source = ChangesetDataSource.Native,
            MergeChangePolicy mergePolicy = MergeChangePolicy.Deny,
            Guid? extensionId = null);

        void Apply(DPersonUpdateInfo updateInfo);

        void Apply(DOrganisationUnitUpdateInfo updateInfo);

        INSettings GetPersonalSettings();
        INSettings GetCommonSettings();
        void ChangeSettings(INSettingsChange change);

        Task<IEnumerable<INHistoryItem>> GetHistoryItemsAsync(IEnumerable<Guid> ids);
    }
}
