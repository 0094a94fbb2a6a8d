/*
 * Reads users and the role tree of the source system through plugin data sets, turns them into
 * DPerson and DOrganisationUnit objects held in the cache, and sends them to the import API.
 * CacheOrganizationUnits must run before Export. It loads users first, then organizations,
 * departments and positions in filtered passes over one role tree, then links rows to their
 * parents by source id. Last, it gives every extra holder of a shared position its own copy. New
 * ids come from two counters on the instance, and id 0 is kept for the root unit.
 */
namespace Welletec.Pilot.Converter.Tools
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;

    using Welletec.AppPlugin;
    using Welletec.Pilot.Common;
    using Welletec.Pilot.Core;
    using Welletec.Pilot.Converter.Cache;
    using Welletec.Pilot.DataClasses;
    using Welletec.Pilot.Server.Api.Contracts;


    using log4net;

    internal class OrganizationUnitsExporter
    {
        private readonly IAppProvider _appProvider;
        private readonly IImportApi _pilotApi;
        private readonly PluginDataSetExporter _dataSetExporter;
        private readonly OrganozationUnitsCache _cache;
        private readonly IExceptionListener _exceptionListener;
        private readonly ILog _logger;
        private readonly DOrganisationUnit _root;

        /// <summary>
        /// Next ids to hand out. Both start at 1 because the root takes id 0, and they only grow,
        /// so ids stay unique within the instance.
        /// </summary>
        private int _personCount = 1;
        private int _orgUnitsCount = 1;

        /// <summary>
        /// Source _ID of the organization named EveryOne, set during the organizations pass. User
        /// rows under it get no position. If no such organization exists it stays 0, so user rows
        /// whose _PARENT is 0 are skipped too.
        /// </summary>
        private int _everyOneId;

        private const string EVERY_ONE = "EveryOne";

        public OrganizationUnitsExporter(
            IAppProvider appProvider, 
            IImportApi pilotApi, 
            PluginDataSetExporter dataSetExporter, 
            OrganozationUnitsCache cache, 
            IExceptionListener exceptionListener, 
            ILog logger, 
            IAnonymousPersonService anonymousPersonService)
        {
            if (appProvider == null)
            {
                throw new ArgumentNullException(nameof(appProvider));
            }

            if (pilotApi == null)
            {
                throw new ArgumentNullException(nameof(pilotApi));
            }

            if (dataSetExporter == null)
            {
                throw new ArgumentNullException(nameof(dataSetExporter));
            }

            if (cache == null)
            {
                throw new ArgumentNullException(nameof(cache));
            }

            _appProvider = appProvider;
            _pilotApi = pilotApi;
            _dataSetExporter = dataSetExporter;
            _cache = cache;
            _exceptionListener = exceptionListener;
            _logger = logger;

            // The root has no source row. Every organization hangs under it, and Export creates it
            // before any other unit.
            _root = new DOrganisationUnit { Id = 0, Title = "root" };

            anonymousPersonService.SetRootDepartment(_root);
        }

        public void CacheOrganizationUnits()
        {
            var oldSource = _appProvider.AppMain.GetInfoAboutCurrentBase(51);
            // Users come first because the final linking pass finds people by their source user
            // name.
            _dataSetExporter.ExportDs(oldSource, ExportUsers, "Экспорт пользователей");

            oldSource = _appProvider.AppWorkFlow.GetRoleTree(1);
            
            // One role tree data set is reused. The _TYPE filter picks organizations (3), then
            // departments (2), then positions (1). The last pass drops the filter, so it also sees
            // user rows of type 0.
            oldSource.Filter = "_TYPE=3";
            oldSource.Filtered = true;
            _everyOneId = 0;
            _dataSetExporter.ExportDs(oldSource, GetOrganizations, "Экспорт организационной структуры");

            oldSource.Filter = "_TYPE=2";
            oldSource.Filtered = true;
            _dataSetExporter.ExportDs(oldSource, GetDepartments, "Экспорт организационной структуры");
            
            oldSource.Filter = "_TYPE=1";
            oldSource.Filtered = true;
            _dataSetExporter.ExportDs(oldSource, GetPositions, "Экспорт организационной структуры");

            oldSource.Filtered = false;
            _dataSetExporter.ExportDs(oldSource, AddDepartmentsLinks, "Экспорт организационной структуры");

            // Runs last because it relies on the Positions lists that the link pass fills.
            CreateNewPositions();
        }

        public void Export()
        {
            _logger.AddHeader("Departments");
            // The root is created first, then units in the cache's order. Each log line pairs the
            // source id with the new id.
            _pilotApi.CreateOrganisationUnit(_root);

            foreach (var orgUnit in _cache.GetOrganizationUnits())
            {
                _pilotApi.CreateOrganisationUnit(orgUnit);
                _logger.InfoFormat($"[{_cache.GetOrganizationUnitPgsId(orgUnit)}]-[{orgUnit.Id}]");
            }

            // Lookup tables keyed by new id. orgUnits also holds the root so that positions with
            // id 0 resolve.
            var people = new ReadOnlyDictionary<int, INPerson>(_cache.GetPeople().ToDictionary(x => x.Id, x => (INPerson)x));
            var orgUnits = new Dictionary<int, INOrganisationUnit> { [_root.Id] = _root };
            foreach (var unit in _cache.GetOrganizationUnits())
            {
                orgUnits[unit.Id] = unit;
            }

            var provider = new OrgUnitProvider(() => Task.FromResult<IReadOnlyDictionary<int, INPerson>>(people), () => Task.FromResult<IReadOnlyDictionary<int, INOrganisationUnit>>(orgUnits));

            _logger.AddHeader("People");
            foreach (var person in _cache.GetPeople())
            {
                foreach (var position in person.Positions)
                {
                    // Every id in a person's Positions must be the root or a cached unit, or the
                    // indexer throws KeyNotFoundException.
                    OrgUnitProvider.OnPositionAdded(person, orgUnits[position], orgUnits);
                }
                _pilotApi.UpsertPerson(person);
                _logger.InfoFormat($"[{_cache.GetPersonPgsId(person)}]-[{person.Id}]");
            }
        }

        private void GetPositions(IPluginDataSet ds, params object[] param)
        {
            // EveryOne rows become neither positions nor departments. Only the organizations pass
            // creates a unit for EveryOne.
            if (ds.AsString("_NAME").Equals(EVERY_ONE, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            var orgUnit = new DOrganisationUnit
                          {
                              Id = _orgUnitsCount,
                              Title = ds.AsString("_NAME"),
                              Kind = OrgUnitKind.Position
                          };
            // Cached under the source _ID, which AddDepartmentsLinks later uses to find this unit.
            _cache.AddOrganizationUnit(ds.AsInteger("_ID"), orgUnit);
            _orgUnitsCount++;
        }

        private void GetDepartments(IPluginDataSet ds, params object[] param)
        {
            if (ds.AsString("_NAME").Equals(EVERY_ONE, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            var orgUnit = new DOrganisationUnit
                          {
                              Id = _orgUnitsCount,
                              Title = ds.AsString("_NAME"),
                              Kind = OrgUnitKind.Department
                          };
            _orgUnitsCount++;
            _cache.AddOrganizationUnit(ds.AsInteger("_ID"), orgUnit);
        }

        private void ExportUsers(IPluginDataSet src, params object[] param)
        {
            var firstName = src.AsString("_FULLUSERNAME");
            var userName = src.AsString("_USERNAME");
            var savedName = userName;
            var userSid = string.Empty;
            var isAdmin = src.AsInteger("_IS_ADMIN") == 1;

            // A user name that is already cached is ignored, so duplicate rows yield one person.
            if (_cache.GetPerson(userName) != null)
                return;

            if (userName.Contains("\\"))
            {
                userSid = GetSid(userName);
                if (string.IsNullOrEmpty(userSid))
                    userName = userName.Replace("\\", "_");
            }

            var person = new DPerson
            {
                DisplayName = firstName,
                Login = userName,
                Id = _personCount,
                Sid = userSid,
                IsAdmin = isAdmin
            };

            // If the cache rejects the person the counter is not advanced, so the next person
            // reuses that id.
            if (!_cache.AddPerson(src.AsInteger("_ID_USER"), savedName, person))
            {
                return;
            }

            _personCount++;
        }

        private string GetSid(string username)
        {
            try
            {
                // Looks the identity up in the current domain. A missing user is reported to the
                // listener and, like any thrown error, yields an empty string, which makes
                // ExportUsers rewrite the login.
                var user = System.DirectoryServices.AccountManagement.UserPrincipal.FindByIdentity(new System.DirectoryServices.AccountManagement.PrincipalContext(System.DirectoryServices.AccountManagement.ContextType.Domain, null), username);
                if (user != null)
                {
                    return user.Sid.Value;
                }
                else
                {
                    var message = $"Неудалось получить SID для пользователя {username}";
                    _exceptionListener.HandleError(new ConverterException(message));
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                _exceptionListener.HandleError(new ConverterException(ex));
                return string.Empty;
            }
        }

        private void GetOrganizations(IPluginDataSet src, params object[] param)
        {
            // EveryOne still becomes a unit here. Its source id is remembered only so that user
            // rows under it can be skipped.
            if (src.AsString("_NAME").Equals(EVERY_ONE, StringComparison.OrdinalIgnoreCase))
            {
                _everyOneId = src.AsInteger("_ID");
            }

            var orgUnit = new DOrganisationUnit
            {
                Id = _orgUnitsCount,
                Title = src.AsString("_NAME"),
                Kind = OrgUnitKind.Department
            };
            _root.Children.Add(orgUnit.Id);
            orgUnit.ParentId = _root.Id;
            _cache.AddOrganizationUnit(src.AsInteger("_ID"), orgUnit);
            _orgUnitsCount++;
        }

        private void AddDepartmentsLinks(IPluginDataSet src, params object[] param)
        {
            if (src.AsInteger("_TYPE") == 3)
            {
                return;
            }

            if (src.AsString("_NAME").Equals(EVERY_ONE, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // Positions (1) and departments (2) are attached to the unit named by _PARENT. If
            // either side is not in the cache, for example a parent that was skipped as EveryOne,
            // the row does nothing.
            if (src.AsInteger("_TYPE") == 1)
            {
                var parentOrg = _cache.GetOrganizationUnit(src.AsInteger("_PARENT"));
                var currentOrg = _cache.GetOrganizationUnit(src.AsInteger("_ID"));
                if (parentOrg != null && currentOrg != null)
                {
                    parentOrg.Children.Add(currentOrg.Id);
                    currentOrg.ParentId = parentOrg.Id;
                }
            }

            if (src.AsInteger("_TYPE") == 2)
            {
                var parentOrg = _cache.GetOrganizationUnit(src.AsInteger("_PARENT"));
                var currentOrg = _cache.GetOrganizationUnit(src.AsInteger("_ID"));
                if (parentOrg != null && currentOrg != null)
                {
                    parentOrg.Children.Add(currentOrg.Id);
                    currentOrg.ParentId = parentOrg.Id;
                }
            }

            // Type 0 rows place the user named by _NAME into the parent unit. Only the first such
            // row counts, because a position is added only while the person has none.
            if (src.AsInteger("_TYPE") == 0)
            {
                var id = src.AsInteger("_PARENT");
                if (id == _everyOneId)
                {
                    return;
                }
                
                var parentOrg = _cache.GetOrganizationUnit(id);

                var person = _cache.GetPerson(src.AsString("_NAME"));
                if (parentOrg != null && person != null)
                {
                    if (!person.Positions.Any())
                    {
                        person.Positions.Add(parentOrg.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Each position unit holds one person. The first holder keeps the original, and every
        /// further holder gets a copy with a new id, the same title and the same parent. For
        /// example, if position 7 is held by A, B and C and the counter is 20, A stays on 7, B
        /// moves to 20 and C moves to 21.
        /// </summary>
        private void CreateNewPositions()
        {
            var people = _cache.GetPeople().ToList();
            var orgUnits = _cache.GetOrganizationUnits().Where(p => p.Kind == OrgUnitKind.Position).ToList();
            var positions = new System.Collections.Generic.List<DOrganisationUnit>();
            foreach (var position in orgUnits)
            {
                var peopleWithPosition = people.Where(x => x.Positions.Contains(position.Id)).ToList();
                if (peopleWithPosition.Count > 0)
                {
                    position.Person = peopleWithPosition[0].Id;
                    for (int i = 1; i < peopleWithPosition.Count; i++)
                    {
                        var pers = peopleWithPosition[i];
                        var tempPosition = new DOrganisationUnit { Id = _orgUnitsCount, Kind = OrgUnitKind.Position, Title = position.Title, Person = pers.Id, ParentId = position.ParentId };
                        // The person's reference to the shared original is replaced by the copy.
                        pers.Positions.RemoveAll(m => m == position.Id);
                        pers.Positions.Add(tempPosition.Id);
                        // The original must be listed among some unit's children, because
                        // FindParent returns null otherwise.
                        FindParent(position).Children.Add(tempPosition.Id);
                        positions.Add(tempPosition);
                        _orgUnitsCount++;
                    }
                }
            }

            foreach (var pos in positions)
            {
                // The copies have no source row, so each gets a key one past the value
                // GetLastOrganizationUnitPgsId returns at that moment. That value is read again
                // for each copy.
                _cache.AddOrganizationUnit(_cache.GetLastOrganizationUnitPgsId() + 1, pos);
            }
        }

        /// <summary>
        /// Scans the cached units in order and returns the first one whose Children contains the
        /// id, or null if none does.
        /// </summary>
        private DOrganisationUnit FindParent(DOrganisationUnit organisationUnit)
        {
            foreach (var department in _cache.GetOrganizationUnits())
            {
                if (department.Children.Contains(organisationUnit.Id))
                {
                    return department;
                }
            }

            return null;
        }
    }
}
