/*
 * Builds the flat, checkable list of types for the export dialog. For each root type it adds the
 * type and then, depth-first, every descendant resolved by id through the repository. It skips ids
 * already listed, id 1, and child types marked as service. The shortcut type always ends up last.
 * For example, roots A(children B, C) and B(child C) give A, B, C, Shortcut.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog
{
    public class TypesViewModel : PropertyChangedBase
    {
        private readonly IProjectionsRepository _repository;
        private readonly IValidationErrorsHandler _validationErrorsHandler;
        private readonly IEnumerable<INType> _rootTypes;
        public ObservableCollection<TypeView> Types { get; set; }
        /// <summary>
        /// Re-evaluated on each read over the root types.
        /// </summary>
        public bool IsSourceFilesExportEnabled => _rootTypes.Any(type => type.IsMountableToDiskRoot());



        internal TypesViewModel(IEnumerable<INType> rootTypes, IProjectionsRepository repository, IValidationErrorsHandler validationErrorsHandler)
        {
            _rootTypes = rootTypes;
            _repository = repository;
            _validationErrorsHandler = validationErrorsHandler;
            Types = new ObservableCollection<TypeView>();

            foreach (var type in rootTypes)
            {
                // Roots are skipped by id and by id 1, but unlike children they are not filtered
                // by IsService.
                if (Types.FirstOrDefault(t => t.Id == type.Id) != null || type.Id == 1)
                    continue;
                Types.Add(new TypeView(type, _validationErrorsHandler));
                GetAllChildTypes(type);
            }

            // If the shortcut type is already listed, the new TypeView is discarded and the
            // existing row is moved to the end. Otherwise the new row is appended.
            var shortcutType = new TypeView(repository.GetType("Shortcut_E67517F1-93F5-4756-B651-133B816D43C8"), _validationErrorsHandler);
            if (Types.FirstOrDefault(t => t.Id == shortcutType.Id) == null)
            {
                Types.Add(shortcutType);
            }
            else
            {
                Types.Move(Types.IndexOf(Types.FirstOrDefault(t => t.Id == shortcutType.Id)), Types.Count - 1);
            }
        }

        private void GetAllChildTypes(INType type)
        {
            foreach (var typeId in type.Children)
            {
                // Adding a type before recursing into it means a child id that loops back to an
                // ancestor is already in Types and is skipped, so the recursion ends.
                if (Types.FirstOrDefault(t => t.Id == typeId) != null || typeId == 1)
                    continue;
                var child = _repository.GetType(typeId);
                if (child.IsService)
                    continue;
                Types.Add(new TypeView(child, _validationErrorsHandler));
                GetAllChildTypes(child);
            }
        }
    }
}
