/*
 * Restores an object's file into the user's Restored folder through Restorer.Save, finding the
 * object's type in the given list by TypeId, and tells the data provider listener about the object
 * only when a restored path comes back.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    class InvalidVersionRestorer : IInvalidVersionRestorer
    {
        private readonly IFileStorage _fileStorage;
        private readonly string _userFolder;
        private readonly IDataProviderListener _dataProviderListener;

        public InvalidVersionRestorer(IFileStorage fileStorage, string userFolder, IDataProviderListener dataProviderListener)
        {
            _fileStorage = fileStorage;
            _userFolder = userFolder;
            _dataProviderListener = dataProviderListener;
        }

        public void Restore(INObject obj, IReadOnlyList<INType> types)
        {
            // FirstOrDefault gives null when no type matches; Restorer.Save then returns an empty
            // string, so no notification is sent.
            var type = types.FirstOrDefault(t => t.Id == obj.TypeId);
            var projectName = Restorer.Save(obj, type, _fileStorage, _userFolder);
            if (!string.IsNullOrEmpty(projectName))
                _dataProviderListener.NotifyOfRestoredObject(obj, type, projectName);
        }
    }
}
