/*
 * Works out which objects should be moved to the recycle bin after a project import, and asks the
 * user about each one before moving it. Candidates are collected into _existObjects by
 * SetFilteredObjectsOnlyAtLevel, each tagged with a level and parent id. Exist then removes every
 * candidate that the import finds again. StartDeleteProcess walks the remaining candidates level
 * by level and shows a dialog for each. The dialog's shared token writes the user's choice into
 * ValidationResult. Accepted candidates, and any remaining candidates below them, are moved to the
 * recycle bin and logged in the import report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Welletec.Pilot.Client;
using Welletec.Pilot.Client.Dialogs.TaskDialog;
using Welletec.Pilot.Client.DocumentImport;
using Welletec.Pilot.Client.ProjectImport;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.Controls.Dialogs.DialogService;

namespace Welletec.Pilot.EnterpriseFeatures.ProjectImport
{
    public class ImportDeleteObjectsManager : IImportDeleteManager
    {
        /// <summary>
        /// One token is shared by every dialog; its ValidationCompleted handler copies the user's
        /// choice into ValidationResult.
        /// </summary>
        private readonly IValidationCompleteTokenSource _completeToken;
        private readonly IDialogService _dialogService;
        private IModifier _modifier;
        private ImportReport _importReport;
        /// <summary>
        /// Deletion candidates. Exist removes entries, and DeleteObjectWithChildren flags entries
        /// with IsDelete once they are moved.
        /// </summary>
        private readonly List<DeletedImportObject> _existObjects;
        private ILoadedObjectsManager _loadedObjects;
        private readonly IFileStorageProvider _fileStorageProvider;

        /// <summary>
        /// Starts as Accept without DoItForAll, so the first candidate always gets a dialog.
        /// </summary>
        public TaskValidationResult ValidationResult = new TaskValidationResult(TaskValidationAction.Accept, false);

        public ImportDeleteObjectsManager(IDialogService dialogService, IModifier modifier, ImportReport importReport, ILoadedObjectsManager loadedObjects, IFileStorageProvider fileStorageProvider)
        {
            _loadedObjects = loadedObjects;
            _fileStorageProvider = fileStorageProvider;
            _modifier = modifier;
            _importReport = importReport;
            _dialogService = dialogService;
            _existObjects = new List<DeletedImportObject>();

            _completeToken = new ValidationCompleteToken();
            _completeToken.ValidationCompleted += (s, e) => ValidationResult = e.Result;
        }

        /// <summary>
        /// Removes the first candidate with this id, and does nothing for an unknown id.
        /// SetFilteredObjectsOnlyAtLevel adds each id at most once.
        /// </summary>
        public void Exist(Guid id)
        {
            var element = _existObjects.FirstOrDefault(p => p.Id.Equals(id));
            if (element != null)
            {
                _existObjects.Remove(element);
            }
        }

        public void Exist(IObject currentObject)
        {
            Exist(currentObject.Id);
        }

        /// <summary>
        /// Skips objects of type id 1, the shortcut type, File types that are not ECM documents,
        /// and service types. ParentId is read from currentObject.Parent.
        /// </summary>
        public void SetFilteredObjectsOnlyAtLevel(IEnumerable<IObject> objects, int level)
        {
            foreach (var currentObject in objects)
            {
                if (currentObject.Type.Id.Equals(1))
                    continue;
                if (currentObject.Type.Name == "Shortcut_E67517F1-93F5-4756-B651-133B816D43C8")
                {
                    continue;
                }

                if (currentObject.Type.Name == "File")
                {
                    if (!currentObject.Type.IsEcmDocument())
                        continue;
                }

                if (currentObject.Type.IsService)
                    continue;

                if (!_existObjects.Select(x => x.Id).Contains(currentObject.Id))
                {
                    _existObjects.Add(new DeletedImportObject
                        { Id = currentObject.Id, ParentId = currentObject.Parent.Id, Title = currentObject.Title, Level = level, Type = currentObject.Type });
                }
            }
        }

        /// <summary>
        /// Recursively adds every child that passes the filter and the same type checks, then
        /// descends into that child.
        /// </summary>
        private void CalculateExistsObjects(IObject currentObject, ITypeFilter filter, int level)
        {
            try
            {
                if (currentObject.Type.Name == "Shortcut_E67517F1-93F5-4756-B651-133B816D43C8")
                {
                    return;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            IEnumerable<Guid> children = null;
            // Children are read through the UI thread dispatcher, and each id is then resolved
            // through _loadedObjects.
            _dialogService.UiThreadDispatcher.Invoke(() => { children = currentObject.Children.Filter(filter); });

            foreach (var id in children)
            {
                var childObject = _loadedObjects.GetObject(id);
                if (childObject.Type.Id.Equals(1))
                    continue;
                if (childObject.Type.Name == "Shortcut_E67517F1-93F5-4756-B651-133B816D43C8")
                {
                    continue;
                }

                if (childObject.Type.Name == "File")
                {
                    if (!currentObject.Type.IsEcmDocument())
                        continue;
                }

                _existObjects.Add(new DeletedImportObject
                {
                    Id = id,
                    ParentId = currentObject.Id,
                    Title = childObject.Title,
                    Level = level,
                    Type = childObject.Type
                });

                CalculateExistsObjects(childObject, filter, ++level);
            }
        }

        public void StartDeleteProcess(CancellationTokenSource cancellationToken)
        {
            // Collects the distinct levels; lastIndex, together with the last element of that
            // level, marks the final prompt.
            var levels = new HashSet<int>(_existObjects.Select(p => p.Level).ToList());
            var lastIndex = levels.LastOrDefault();
            foreach (var index in levels)
            {
                // The !IsDelete filter skips candidates already moved as descendants of an earlier
                // element.
                var elements = _existObjects.Where(p => p.Level.Equals(index) && !p.IsDelete);
                foreach (var element in elements)
                {
                    // Once the user picks DoItForAll, the stored action is reused for every
                    // remaining element without prompting.
                    if (!ValidationResult.DoItForAll)
                    {
                        if (lastIndex == index && elements.LastOrDefault() == element)
                            _completeToken.SetIsLastItem(true);
                        ShowDialog(element.Title);
                    }

                    // Any other action, such as skip, leaves the object in the database.
                    if (ValidationResult.Action.Equals(TaskValidationAction.Accept))
                    {
                        DeleteObjectWithChildren(element);
                    }
                    else if (ValidationResult.Action.Equals(TaskValidationAction.AbortTask))
                    {
                        // Cancelling and returning stops all remaining levels, not just the
                        // current one.
                        cancellationToken.Cancel();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// On the UI thread, moves the object to the recycle bin and records it in the report. It
        /// then recurses into every candidate whose ParentId is this object, so children that Exist
        /// removed stay in place.
        /// </summary>
        private void DeleteObjectWithChildren(DeletedImportObject deletedImportObject)
        {
            _dialogService.UiThreadDispatcher.Invoke(() => {
                _modifier.MoveToRecycleBin(deletedImportObject.Id, deletedImportObject.ParentId, null);
                _importReport.DeleteObject(deletedImportObject.Id, deletedImportObject.ParentId, deletedImportObject.Title, deletedImportObject.Type);
                deletedImportObject.IsDelete = true;
                foreach (var item in _existObjects.Where(p => p.ParentId.Equals(deletedImportObject.Id)))
                    DeleteObjectWithChildren(item);
            });
        }

        private void ShowDialog(string title)
        {
            // The element title is formatted into the subtitle. Continue and skip texts tell the
            // user that the element goes to the recycle bin or remains in the database.
            var taskDialogTitles = new TaskDialogTitlesInfo
            {
                Title = Client.LocalizationResources.RemoveByProjectImport,
                SubTitle = string.Format(Client.LocalizationResources.RemoveByProjectImportSubtitle, title),
                ContinueTitle = Client.LocalizationResources.DeleteElement,
                ContinueSubtitle = Client.LocalizationResources.ElementWillBeRemoveToCart,
                SkipTitle = Client.LocalizationResources.SkipDeleting,
                SkipSubtitle = Client.LocalizationResources.ElementRemainsInDataBase
            };

            // The view model gets the shared _completeToken, which is how the user's answer
            // reaches ValidationResult.
            var viewModel = new TaskDialogViewModel(title, _completeToken, taskDialogTitles);
            _dialogService.ShowDialogOnUiThread(viewModel, DialogOptions.FixedSizeDialogOptions);
        }
    }
}
