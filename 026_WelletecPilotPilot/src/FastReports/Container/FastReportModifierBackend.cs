/*
 * Implements IModifierBackend for report building by handing most reads to the repository exposed
 * by the ReportDataProvider. Single objects and batches of objects are loaded through
 * ReportDataSource together with the context. User states come from the local types cache rather
 * than the repository. The async methods do their work synchronously on the caller's thread and
 * return already completed tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.AgreementTask;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Pilot.Reports;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Dialogs;

namespace Welletec.Pilot.Pilot.FastReports.Container
{
    class FastReportModifierBackend : IModifierBackend
    {               
        IContextWrapper _context;        
        ReportDataProvider _dataProvider;
        ILocalTypesCache _cachedData;

        public FastReportModifierBackend(IContextWrapper context, ReportDataProvider dataProvider, ILocalTypesCache cachedData)
        {
            _context = context;
            _dataProvider = dataProvider;
            _cachedData = cachedData;           
        }

        public Guid GetDatabaseId()
        {
            return _dataProvider.Repository.GetDatabaseId();
        }

        public IReadOnlyDictionary<int, INType> GetTypes()
        {
            return _dataProvider.Repository.GetTypes();            
        }

        public INPerson CurrentPerson()
        {
            return _dataProvider.Repository.CurrentPerson();            
        }

        public IReadOnlyDictionary<int, INPerson> GetPeople()
        {
            return _dataProvider.Repository.GetPeople();           
        }

        public IReadOnlyDictionary<int, INOrganisationUnit> GetOrganisationUnits()
        {
            return _dataProvider.Repository.GetOrganisationUnits();
        }

        public INMetadata GetMetadata()
        {
            return _dataProvider.Repository.GetMetadata();
        }

        public INObject GetObject(Guid id)
        {
            // Loads through ReportDataSource with the context, not straight from the repository as
            // GetObjectAsync does, so the two paths run different code.
            return ReportDataSource.LoadObject(id, _dataProvider, _context).Source;
        }

        public IObjectSecurity GetObjectSecurity()
        {
            return _dataProvider.Repository.GetObjectSecurity();
        }

        public IFileStorageHandler GetFileStorageHandler()
        {
            // Returns the shared UnsupportedFileStorageHandler instance; no handler is built from
            // the constructor arguments.
            return UnsupportedFileStorageHandler.Instanse;
        }

        public IReadOnlyCollection<int> GetSubscribers(INObject obj)
        {
            return _dataProvider.Repository.GetSubscribers(obj);
        }

        /// <summary>
        /// The repository read happens before Task.FromResult, so callers get a finished task and
        /// nothing is moved to another thread.
        /// </summary>
        public Task<INObject> GetObjectAsync(Guid id)
        {
            return Task.FromResult(_dataProvider.Repository.GetObject(id).Source);         
        }

        public Task<IReadOnlyCollection<int>> GetSubscribersAsync(INObject obj)
        {
            return Task.FromResult(_dataProvider.Repository.GetSubscribers(obj));
        }

        public IReadOnlyDictionary<Guid, INUserState> GetUserStates()
        {
            // Served from the local types cache given to the constructor, not from the repository
            // behind the data provider.
            return _cachedData.UserStates;
        }        

        public IEnumerable<INObject> GetObjects(Guid[] ids)
        {
            // LoadObjects is called at once, but the Select that unwraps each Source is lazy and
            // runs only when the caller enumerates.
            return ReportDataSource.LoadObjects(ids, _dataProvider, _context).Select(x => x.Source);
        }
    }
}
