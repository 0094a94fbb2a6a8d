/*
 * View model for a dialog about one value that is already used by other objects of a type. It
 * takes one ValueCheckingResult and shows a title plus a subtitle built from the type title, the
 * value and the attribute title. It offers two commands, skip or open the first matching object;
 * both call CloseView, passing true for skip and false before navigating.
 */
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Controls.ObjectCard.UniqueVerification
{
    using LocalizationResources = Welletec.Pilot.ClientCore.LocalizationResources;
    class UniqueVerificationViewModel : PropertyChangedBase, ITitleProvider
    {
        private readonly System.Collections.Generic.IEnumerable<System.Guid> _ids;
        private readonly INavigation _navigationService;
        private readonly INType _type;
        private readonly INAttribute _attribute;
        private readonly object _value;

        public UniqueVerificationViewModel(ValueCheckingResult valueCheckingResult, INavigation navigationService, INType type, bool allowDublicateCreation)
        {
            // The ids are kept as given, so a deferred filtered sequence is re-evaluated by each
            // call to Any and First.
            _ids = valueCheckingResult.ObjectIds;
            _navigationService = navigationService;
            _type = type;
            AllowDublicateCreation = allowDublicateCreation;
            _attribute = valueCheckingResult.Attribute;
            _value = valueCheckingResult.Value;
            _skipCommand = new DelegateCommand(Skip);
            _goToObjectCommand = new DelegateCommand(GoToObject);
        }

        public bool AllowDublicateCreation { get; }

        private readonly DelegateCommand _skipCommand;
        public ICommand SkipCommand
        {
            get { return _skipCommand; }
        }
        private readonly DelegateCommand _goToObjectCommand;
        public ICommand GoToObjectCommand
        {
            get { return _goToObjectCommand; }
        }

        public string Title
        {
            get { return LocalizationResources.UniqueVerificationTitle; }
        }
        public string SubTitle
        {
            get { return string.Format(LocalizationResources.UniqueVerificationSubTitle, _type.Title, _value, _attribute.Title); }
        }
        private void GoToObject()
        {
            // With no matching ids the command does nothing and the dialog stays open.
            if (!_ids.Any())
            {
                return;
            }
            var id = _ids.First();
            // Closes first, then navigates; when there are several matches, only the first id is
            // opened.
            CloseView(false);
            _navigationService.ShowObject(id);
        }

        private void Skip()
        {
            CloseView(true);
        }

        public override string ToString()
        {
            return GetType().Name;
        }
    }
}
