/*
 * Administers the server's organisation tree, its people, the metadata and the counters, and also
 * hands search connect calls to two searcher services. Edits to org units and people run inside a
 * scope from _transactionStorage and are saved through _storage. After each edit, the
 * OrgUnitProvider built in the constructor works out which people need new data, and those people
 * are saved back with their stored password left as it was. Most editing methods return a tuple of
 * the org units and the people they wrote, so the caller can pass the changes on. People imported
 * from AD or LDAP go through CreatePerson, and SyncPeople later refreshes them from the same
 * directory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    class DatabaseAdministrator : IDatabaseAdministrator
    {
        private readonly IServerStorage _storage;
        private readonly ITransactionStorage _transactionStorage;
        private readonly IDomainInfoProvider _domainInfoProvider;
        private readonly IDraftSearcher _draftSeacher;
        private readonly ITextSearcher _textSearcher;
        private readonly ICounterProvider _counterProvider;
        /// <summary>
        /// Gets delegates rather than loaded snapshots, so each time it runs them it reads people
        /// and units as storage holds them at that moment.
        /// </summary>
        private readonly OrgUnitProvider _calculator;

        /// <summary>
        /// Throws ArgumentNullException for a null storage, transaction storage, draft searcher,
        /// text searcher or counter provider.
        /// </summary>
        public DatabaseAdministrator(IServerStorage storage, ITransactionStorage transactionStorage, IDomainInfoProvider domainInfoProvider, IDraftSearcher draftSeacher, ITextSearcher textSearcher, ICounterProvider counterProvider)
        {
            if (storage == null) 
                throw new ArgumentNullException("storage");
            if (transactionStorage == null) 
                throw new ArgumentNullException("transactionStorage");
            if (draftSeacher == null)
                throw new ArgumentNullException("draftSeacher");
            if (textSearcher == null)
                throw new ArgumentNullException("textSearcher");
            if (counterProvider == null)
                throw new ArgumentNullException("counterProvider");
            _storage = storage;
            _transactionStorage = transactionStorage;
            _domainInfoProvider = domainInfoProvider;
            _draftSeacher = draftSeacher;
            _textSearcher = textSearcher;
            _counterProvider = counterProvider;
            // Each delegate keys its items by Id and casts them to the provider's interface types.
            // ToDictionary throws if two loaded items share an Id.
            _calculator = new OrgUnitProvider(
                () => LoadPeople().ToDictionary(x => x.Id, x => (INPerson)x),
                () => LoadOrganisationUnits().ToDictionary(x => x.Id, x => (INOrganisationUnit)x));
        }

        /// <summary>
        /// Disposes only the storage and the two searchers.
        /// </summary>
        public void Dispose()
        {
            _storage.Dispose();
            _draftSeacher.Dispose();
            _textSearcher.Dispose();
        }


        /// <summary>
        /// Copies the people into a new list so callers can filter and change it without reading
        /// storage again.
        /// </summary>
        public List<DPerson> LoadPeople()
        {
            return _storage.LoadPeople().ToList();
        }

        public List<DOrganisationUnit> LoadOrganisationUnits()
        {
            return _storage.LoadOrganisationUnits().ToList();
        }

        public DOrganisationUnit GetOrganisationUnit(int id)
        {
            return _storage.GetOrganisationUnit(id);
        }

        /// <summary>
        /// Updated is required, and the method throws before any write if it is null. Created is
        /// optional and, if given, becomes a new child of Updated. A check that fails throws before
        /// scope.Commit is reached, so the scope is never committed.
        /// </summary>
        public Tuple<List<DOrganisationUnit>, List<DPerson>> ChangeOrganisationUnit(DOrganisationUnitChangesetData changes)
        {
            List<DOrganisationUnit> updatedOrganisationUnits = new List<DOrganisationUnit>();
            List<DPerson> updatedPeople = new List<DPerson>();

            using (var scope = _transactionStorage.BeginTransaction())
            {
                if (changes.Updated == null)
                {
                    throw new PilotServerException();
                }

                if (changes.Created != null)
                {
                    // New ids are one past the highest stored id. For example, with a highest id
                    // of 41 the created unit gets 42.
                    changes.Created.Id = (int)_storage.GetMaxOrganisationUnitId() + 1;
                    _storage.UpdateOrganisationUnit(changes.Created);
                    // Created is stored and its id is added to Updated.Children before Updated is
                    // checked. This is why the checks at 128 find the new child and the no-removal
                    // check at 124 still passes.
                    changes.Updated.Children.Add(changes.Created.Id);

                    if (changes.Created.Children.Any(child => _storage.GetOrganisationUnit(child) == null))
                    {
                        throw new PilotServerException("[Created] OrganisationUnit child doesn't not exist");
                    }
                    if (changes.Created.IsPosition && changes.Created.Children.Count > 0)
                    {
                        throw new PilotServerException("[Created] OrganisationUnit leaf can not have children");
                    }
                    // A unit that lists its own id as a child would make the tree loop back on
                    // itself.
                    if (changes.Created.Children.Contains(changes.Created.Id))
                    {
                        throw new PilotServerException("[Created] OrganisationUnit could not have linked tree");
                    }
                    // A position can't be created directly under the unit whose id is 0.
                    if (changes.Created.IsPosition && changes.Updated.Id == 0)
                    {
                        throw new PilotServerException("[Created] OrganisationUnit leaf can not be added to the tree");
                    }

                    updatedOrganisationUnits.Add(changes.Created);

                    // Only positions carry people, so only a new position makes the provider
                    // recompute people. Each returned person is saved and added to the result.
                    if (changes.Created.IsPosition)
                    {
                        var permissionUpdateList = _calculator.CalculatePosition(changes.Created);
                        foreach (var person in permissionUpdateList)
                        {
                            UpdateStoragePerson(person);
                        }
                        updatedPeople.AddRange(permissionUpdateList);
                    }
                }

                // The stored copy is the base for the checks that follow and the source of the
                // version number.
                var stored = _storage.GetOrganisationUnit(changes.Updated.Id);
                if (stored == null)
                {
                    throw new PilotServerException("[Updated] OrganisationUnit does not exist");
                }
                // Children may be added here but never removed. For example, stored [3,5] with
                // incoming [3,5,9] passes, while incoming [3] throws.
                if (stored.Children.Any(child => !changes.Updated.Children.Contains(child)))
                {
                    throw new PilotServerException("[Updated] OrganisationUnit's children can not be changed");
                }
                if (changes.Updated.Children.Any(child => _storage.GetOrganisationUnit(child) == null))
                {
                    throw new PilotServerException("[Updated] OrganisationUnit child does not exist");
                }
                if (changes.Updated.Children.Contains(changes.Updated.Id))
                {
                    throw new PilotServerException("[Updated] OrganisationUnit could not have linked tree");
                }
                if (changes.Updated.IsPosition && changes.Updated.Children.Count > 0)
                {
                    throw new PilotServerException("[Updated] OrganisationUnit leaf can not have children");
                }
                // The incoming Version is ignored and the stored one is kept.
                changes.Updated.Version = stored.Version;

                // A deleted unit loses its main person (set to -1) and all its vice persons before
                // it is saved.
                if (changes.Updated.IsDeleted)
                {
                    changes.Updated.Person = -1;
                    changes.Updated.VicePersons.Clear();
                }

                _storage.UpdateOrganisationUnit(changes.Updated);

                // The cascade runs only when the deleted flag actually changes. Resaving a unit
                // that is already deleted does not walk its subtree again.
                if (stored.IsDeleted != changes.Updated.IsDeleted)
                {
                    if (changes.Updated.IsPosition)
                    {
                        // For a position, the only cascade is to take this position's id out of
                        // every person's Positions.
                        updatedPeople.AddRange(RemovePeopleFromPosition(changes.Updated.Id));
                    }
                    else
                    {
                        // LoadAllChildren is lazy and reads storage, so it is copied into a list
                        // once. That list is used both for the writes and for the returned units.
                        var allSubtree = new List<DOrganisationUnit>(LoadAllChildren(changes.Updated));
                        foreach (var ou in allSubtree)
                        {
                            // Every descendant takes the parent's new flag, whether that is
                            // deleting or restoring. Deleted ones also lose their people, as at
                            // 142.
                            ou.IsDeleted = changes.Updated.IsDeleted;
                            if (ou.IsDeleted)
                            {
                                ou.Person = -1;
                                ou.VicePersons.Clear();
                            }

                            _storage.UpdateOrganisationUnit(ou);

                            if (ou.IsPosition)
                            {
                                updatedPeople.AddRange(RemovePeopleFromPosition(ou.Id));
                            }
                        }

                        updatedOrganisationUnits.AddRange(allSubtree);
                    }
                }

                // Updated goes into the result after any Created unit and any subtree units.
                updatedOrganisationUnits.Add(changes.Updated);

                if (changes.Updated.IsPosition)
                {
                    // The position is recomputed here even if it was just deleted and its people
                    // removed at 154.
                    var permissionUpdateList = _calculator.CalculatePosition(changes.Updated);
                    foreach (var person in permissionUpdateList)
                    {
                        UpdateStoragePerson(person);
                    }
                    updatedPeople.AddRange(permissionUpdateList);
                }

                scope.Commit();
            }


            return new Tuple<List<DOrganisationUnit>, List<DPerson>>(updatedOrganisationUnits, updatedPeople);
        }

        /// <summary>
        /// Reads the whole tree into a dictionary first. An unknown id in orgUnitsToMove, or an
        /// unknown newParentId, throws KeyNotFoundException from the indexer.
        /// </summary>
        public Tuple<List<DOrganisationUnit>, List<DPerson>> MoveOrganisationUnits(IEnumerable<int> orgUnitsToMove, int newParentId)
        {
            List<DOrganisationUnit> updatedOrgUnits = new List<DOrganisationUnit>();
            List<DPerson> updatedPersons = new List<DPerson>();
            using (var scope = _transactionStorage.BeginTransaction())
            {
                var orgStructure = _storage.LoadOrganisationUnits().ToDictionary(x => x.Id);
                var newParent = orgStructure[newParentId];
                if (newParent.IsPosition)
                {
                    throw new PilotServerException("Position can not have children");
                }

                foreach (var orgUnitId in orgUnitsToMove)
                {
                    var orgUnit = orgStructure[orgUnitId];
                    // Checks for a cycle before the self check. A unit can't go under any of its
                    // own descendants.
                    if (IsParent(orgUnit, newParent, orgStructure))
                    {
                        throw new PilotServerException("Parent organisation unit can not be moved to child organisation unit");
                    }
                    if (orgUnit.Id == newParentId)
                    {
                        throw new PilotServerException("Organisation unit can not be move to itself");
                    }

                    // The current parent is the first unit that lists the id as a child, and First
                    // throws if no unit does. All units come from the same dictionary, so the
                    // changes made in one pass are seen by the next.
                    DOrganisationUnit parent = orgStructure.Values.First(x => x.Children.Contains(orgUnitId));
                    parent.Children.Remove(orgUnitId);
                    // Moving a unit under the parent it already has removes it and adds it again,
                    // which puts it at the end of Children.
                    newParent.Children.Add(orgUnitId);
                    _storage.UpdateOrganisationUnit(parent);
                    updatedOrgUnits.Add(parent);
                    updatedOrgUnits.Add(orgUnit);
                }

                // The new parent is saved once, after all of its new children have been added.
                _storage.UpdateOrganisationUnit(newParent);
                updatedOrgUnits.Add(newParent);
                foreach (var updatedOrgUnit in updatedOrgUnits)
                {
                    // Every touched unit is recomputed: old parents, moved units and the new
                    // parent. A unit that was the old parent for several moves appears, and is
                    // recomputed, more than once.
                    foreach (var person in _calculator.CalculatePosition(updatedOrgUnit))
                    {
                        UpdateStoragePerson(person);
                        updatedPersons.Add(person);
                    }
                }

                scope.Commit();
            }

            return Tuple.Create(updatedOrgUnits, updatedPersons);
        }

        /// <summary>
        /// Searches movedUnit's whole subtree, depth first, for newParent. For example, with A→[B]
        /// and B→[C], moving A under C finds C among B's children and returns true.
        /// </summary>
        private bool IsParent(DOrganisationUnit movedUnit, DOrganisationUnit newParent, Dictionary<int, DOrganisationUnit> orgStructure)
        {
            return movedUnit.Children.Contains(newParent.Id) || movedUnit.Children.Any(x => IsParent(orgStructure[x], newParent, orgStructure));
        }

        /// <summary>
        /// Loads the stored record only to get its password value through the out parameter. The
        /// person is then written back with that value, so the password stays the same. The loaded
        /// person itself is discarded.
        /// </summary>
        private void UpdateStoragePerson(DPerson person)
        {
            string dummy;
            _storage.LoadPerson(person.Id, out dummy);
            _storage.UpdatePerson(person, dummy);
        }

        /// <summary>
        /// Not an iterator, so every save happens when the method is called, not when the result is
        /// read. RemoveAll drops every copy of the id, even repeated ones.
        /// </summary>
        private IEnumerable<DPerson> RemovePeopleFromPosition(int orgUnitId)
        {
            var result = new List<DPerson>();
            foreach (var person in LoadPeople().Where(p => p.Positions.Contains(orgUnitId)))
            {
                person.Positions.RemoveAll(x => x == orgUnitId);
                UpdateStoragePerson(person);
                result.Add(person);
            }

            return result;
        }

        /// <summary>
        /// The transaction is kept apart from the core so UpdatePerson can call the core inside its
        /// own transaction.
        /// </summary>
        public Tuple<List<DOrganisationUnit>, List<DPerson>> SetPeopleOnPosition(DPersonOnPositionData data)
        {
            Tuple<List<DOrganisationUnit>, List<DPerson>> result = null;
            using (var scope = _transactionStorage.BeginTransaction())
            {
                result = SetPeopleOnPositionCore(data);

                scope.Commit();
            }

            return result;
        }

        /// <summary>
        /// Allows changes only on an existing, non-deleted position. The changes are made on the
        /// copy returned by Clone, and that copy is what gets saved and returned.
        /// </summary>
        private Tuple<List<DOrganisationUnit>, List<DPerson>> SetPeopleOnPositionCore(DPersonOnPositionData data)
        {
            var updatedOrganisationUnits = new List<DOrganisationUnit>();
            var org = _storage.GetOrganisationUnit(data.PositionId);
            if (org == null)
            {
                throw new PilotServerException("Can't find OrganisationUnit");
            }
            if (org.IsDeleted)
            {
                throw new PilotServerException("OrganisationUnit is marked as deleted");
            }
            if (!org.IsPosition)
            {
                throw new PilotServerException("Can't set person on department. Person must be set on position only");
            }
            var saved = org.Clone();

            // A non-null VicePeople replaces the whole vice list. If its Ids is null, the list is
            // cleared. A null VicePeople leaves the list as it is.
            if (data.VicePeople != null)
            {
                saved.VicePersons.Clear();
                if (data.VicePeople.Ids != null)
                    saved.VicePersons.AddRange(data.VicePeople.Ids);
            }
            // A null Person leaves the main person unchanged. A value of -1 clears it and skips
            // the check for a single main position.
            if (data.Person.HasValue)
            {
                if (data.Person.Value != -1)
                {
                    // A person may be main person on only one non-deleted unit. For example, if
                    // person 7 holds position 12, setting 7 on 12 again passes, but setting 7 on
                    // 15 throws.
                    var distPosition = _storage.LoadOrganisationUnits().FirstOrDefault(p => p.Person == data.Person.Value && !p.IsDeleted);
                    if (distPosition != null && distPosition.Id != data.PositionId)
                    {
                        throw new PilotServerException("User can not have many main positions");
                    }
                }
                saved.Person = data.Person.Value;
            }

            _storage.UpdateOrganisationUnit(saved);
            updatedOrganisationUnits.Add(saved);

            var personPermissionList = _calculator.CalculatePosition(saved);

            // Saves each recomputed person with their stored password, the same way
            // UpdateStoragePerson does.
            foreach (var person in personPermissionList)
            {
                string dummy;
                _storage.LoadPerson(person.Id, out dummy);
                _storage.UpdatePerson(person, dummy);
            }

            return new Tuple<List<DOrganisationUnit>, List<DPerson>>(updatedOrganisationUnits, personPermissionList);
        }

        public long GetDatabaseVersion()
        {
            return _storage.GetDatabaseVersion();
        }

        public DMetadata GetMetadata(long localVersion)
        {
            return _storage.LoadMetadata();
        }

        /// <summary>
        /// Checks the new metadata against what is stored, then saves it one version higher. For
        /// example, stored version 14 gives 15, and that number is returned.
        /// </summary>
        public long UpdateMetadata(DMetadata metadata)
        { 
            var current = _storage.LoadMetadata();
            MetadataValidator.Check(metadata, current);
            using (var scope = _transactionStorage.BeginTransaction())
            {
                metadata.Version = current.Version + 1;
                _storage.UpdateMetadata(metadata);

                scope.Commit();
                return metadata.Version;
            }
        }

        public Guid GetDatabaseId()
        {
            return _storage.GetDatabaseId();
        }

        /// <summary>
        /// Yields descendants lazily and depth first, each unit after its own subtree, and never
        /// yields ou itself. For example, with U→[A] and A→[B], it yields B and then A.
        /// </summary>
        private IEnumerable<DOrganisationUnit> LoadAllChildren(DOrganisationUnit ou)
        {
            foreach (var id in ou.Children)
            {
                var item = _storage.GetOrganisationUnit(id);
                foreach (var child in LoadAllChildren(item))
                {
                    yield return child;
                }
                yield return item;
            }
        }


        /// <summary>
        /// The login must be unique among non-deleted people, compared without case using the
        /// current culture. A deleted person's login can be reused. The password arrives
        /// AES-encrypted and is decrypted, then hashed before it is stored. The same instance is
        /// returned with its new Id.
        /// </summary>
        public DPerson CreatePerson(DPerson person, string encryptedPassword)
        {
            if (_storage.LoadPeople().Where(p => string.Equals(p.Login, person.Login, StringComparison.CurrentCultureIgnoreCase)).ToList().Any(p => !p.IsDeleted))
            {
                throw new PilotServerException("Person with the same login already exists");
            }

            if (person.Positions.Any(child => _storage.GetOrganisationUnit(child) == null))
            {
                throw new PilotServerException("OrganisationUnit child does not exist");
            }
            person.Id = (int)_storage.GetMaxPersonId() + 1;
            _storage.UpdatePerson(person, PasswordEx.CreateHash(AesEx.DecryptAes(encryptedPassword)));
            return person;
        }

        /// <summary>
        /// Keeps the stored password hash unless a new encrypted password is given. Returns the org
        /// units and people it wrote.
        /// </summary>
        public Tuple<List<DOrganisationUnit>, List<DPerson>> UpdatePerson(DPerson person, string password = null)
        {
            var updatedPersons = new List<DPerson>();
            var updatedOrgUnits = new List<DOrganisationUnit>();
            using (var scope = _transactionStorage.BeginTransaction())
            {
                string savedPassword;
                var storedPerson = _storage.LoadPerson(person.Id, out savedPassword);
                if (storedPerson == null)
                {
                    throw new PilotServerException("Person with id {0} does not exist", person.Id);
                }

                // The uniqueness check runs only if the login really changes. A change of letter
                // case alone passes.
                if (!string.Equals(storedPerson.Login, person.Login, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!LoadPeople().Where(p => string.Equals(p.Login, person.Login, StringComparison.CurrentCultureIgnoreCase)).All(p => p.IsDeleted))
                    {
                        throw new PilotServerException("Person with the same login already exists");
                    }
                }

                if (person.Positions.Any(child => _storage.GetOrganisationUnit(child) == null))
                {
                    throw new PilotServerException("OrganisationUnit child does not exist");
                }

                // SequenceEqual compares in order, so both the members and the order of Positions
                // must match what is stored. Positions change only through the org unit methods.
                if (!person.Positions.SequenceEqual(storedPerson.Positions))
                {
                    throw new PilotServerException("Changing person position is not allowed");
                }

                if (password != null)
                {
                    savedPassword = PasswordEx.CreateHash(AesEx.DecryptAes(password));
                }

                // Before deleting, the person is taken off every live position, both as main
                // person (-1) and as a vice person. This reuses the core method inside the current
                // transaction.
                if (person.IsDeleted)
                {
                    foreach (var orgUnit in _storage.LoadOrganisationUnits().Where(x => x.IsPosition && !x.IsDeleted).ToList())
                    {
                        DPersonOnPositionData data = new DPersonOnPositionData { PositionId = orgUnit.Id };
                        if (orgUnit.Person == person.Id)
                        {
                            data.Person = -1;
                        }
                        if (orgUnit.VicePersons.Contains(person.Id))
                        {
                            var vicePeople = new DVicePeopleData();
                            vicePeople.Ids.AddRange(orgUnit.VicePersons.Where(x => x != person.Id));
                            data.VicePeople = vicePeople;
                        }

                        if (data.Person.HasValue || data.VicePeople != null)
                        {
                            var updateResult = SetPeopleOnPositionCore(data);
                            // Later results replace earlier entries with the same Id, so each unit
                            // and each person appears once in its latest state.
                            updatedOrgUnits = updatedOrgUnits.Where(updated => updateResult.Item1.FirstOrDefault(@new => @new.Id == updated.Id) == null).ToList();
                            updatedOrgUnits.AddRange(updateResult.Item1);

                            updatedPersons = updatedPersons.Where(updated => updateResult.Item2.FirstOrDefault(@new => @new.Id == updated.Id) == null).ToList();
                            updatedPersons.AddRange(updateResult.Item2);
                        }
                    }

                    // The deleted person loses all positions. Their own saved instance replaces
                    // any copy the position updates returned.
                    person.Positions.Clear();
                    _storage.UpdatePerson(person, savedPassword);
                    updatedPersons = updatedPersons.Where(updated => updated.Id != person.Id).ToList();
                    updatedPersons.Add(person);
                }
                else
                {
                    _storage.UpdatePerson(person, savedPassword);

                    // For a person who is not deleted, the result is only the people the provider
                    // returns, and the list of org units stays empty.
                    updatedPersons = _calculator.CalculateInactive(person);

                    foreach (var updatedPerson in updatedPersons)
                    {
                        string dummy;
                        _storage.LoadPerson(updatedPerson.Id, out dummy);
                        _storage.UpdatePerson(updatedPerson, dummy);
                    }
                }

                scope.Commit();
            }
            return new Tuple<List<DOrganisationUnit>, List<DPerson>>(updatedOrgUnits, updatedPersons);
        }

        /// <summary>
        /// Looks up the AD account by sid and domain. A locked-out or disabled account is imported
        /// as inactive. The encrypted empty string decrypts back to an empty password, which
        /// CreatePerson then hashes.
        /// </summary>
        public DPerson ImportAdPerson(string sid, string domainName)
        {
            var adUser = _domainInfoProvider.GetAdUser(sid, domainName);
            var person = new DPerson
            {
                Login = adUser.AccountName,
                DisplayName = adUser.DisplayName,
                Sid = adUser.Sid,
                Email = adUser.Email,
            };
            
            if (adUser.IsLockout || adUser.IsDisabled)
                person.IsInactive = true;
            
            CreatePerson(person, AesEx.EncryptAes(string.Empty));
            return person;
        }

        /// <summary>
        /// Unlike the AD import, this sets no inactive flag from the directory.
        /// </summary>
        public DPerson ImportLdapPerson(string ldapLogin)
        {
            var ldapUser = _domainInfoProvider.GetLdapUser(ldapLogin);
            var person = new DPerson
            {
                Login = ldapUser.UidLogin,
                DisplayName = ldapUser.DisplayName,
                UidDn = ldapUser.UidDn,
                Email = ldapUser.Email,
            };

            CreatePerson(person, AesEx.EncryptAes(string.Empty));
            return person;
        }

        /// <summary>
        /// Matches stored people to the input by plain, case-sensitive login equality. A person
        /// with a Sid is refreshed from AD, otherwise one with a UidDn from LDAP, and anyone with
        /// neither is skipped. loginsForSync is a lazy query, so it walks personsForSync again for
        /// each stored person.
        /// </summary>
        public List<DPerson> SyncPeople(IEnumerable<DPerson> personsForSync)
        {
            var loginsForSync = personsForSync.Select(p => p.Login);
            var personsForUpdate = _storage.LoadPeople().ToList();
            var updatedList = new List<DPerson>();
            foreach (var person in personsForUpdate.Where(p => loginsForSync.Contains(p.Login)))
            {
                if (!string.IsNullOrEmpty(person.Sid))
                {
                    UpdatePersonImportedFromActiveDirectory(person, updatedList);
                }
                else if (!string.IsNullOrEmpty(person.UidDn))
                {
                    UpdatePersonImportedFromLdap(person, updatedList);
                }
            }
            return updatedList;
        }

        /// <summary>
        /// Looks up the account by Sid alone, with no domain. If it isn't found, the person is
        /// neither saved nor returned. The inactive flag can be set here but is never cleared.
        /// </summary>
        private void UpdatePersonImportedFromActiveDirectory(DPerson person, List<DPerson> result)
        {
            var adUser = _domainInfoProvider.GetAdUser(person.Sid, null);
            if (adUser == null) return;
            
            person.Login = adUser.AccountName;
            person.DisplayName = adUser.DisplayName;
            person.Email = adUser.Email;
            
            if (adUser.IsLockout || adUser.IsDisabled)
                person.IsInactive = true;

            UpdateStoragePerson(person);
            result.Add(person);
        }

        /// <summary>
        /// Looks up by the stored login, which may then be replaced by the directory's UidLogin.
        /// </summary>
        private void UpdatePersonImportedFromLdap(DPerson person, List<DPerson> result)
        {
            var ldapUser = _domainInfoProvider.GetLdapUser(person.Login);
            if (ldapUser == null) return;
            
            person.Login = ldapUser.UidLogin;
            person.DisplayName = ldapUser.DisplayName;
            person.Email = ldapUser.Email;
            
            UpdateStoragePerson(person);
            result.Add(person);
        }

        /// <summary>
        /// Hands the connect call to the draft searcher and returns its string.
        /// </summary>
        public string DraftSearchConnect()
        {
            return _draftSeacher.Connect();
        }

        /// <summary>
        /// Hands the connect call to the text searcher and returns its string.
        /// </summary>
        public string TextSearchConnect()
        {
            return _textSearcher.Connect();
        }

        public void DraftSearchDisconnect()
        {
            _draftSeacher.Disconnect();
        }

        /// <summary>
        /// Removes only the draft searcher's database, through the draft searcher.
        /// </summary>
        public void RemoveDatabase()
        {
            _draftSeacher.RemoveDatabase();
        }

        /// <summary>
        /// The counter methods from here on hand each call to the counter provider unchanged.
        /// </summary>
        public IEnumerable<String> GetCounterNames()
        {
            return _counterProvider.GetCounterNames();
        }

        public IEnumerable<DCounter> GetCounters()
        {
            return _counterProvider.GetCounters();
        }

        public DCounter GetCounter(string name)
        {
            return _counterProvider.GetCounter(name);
        }

        public void UpdateCounter(DCounter value)
        {
            _counterProvider.UpdateCounter(value);
        }

        public void DeleteCounter(string name)
        {
            _counterProvider.DeleteCounter(name);
        }
    }
}
