/*
 * Represents a remark the user has just placed on the panorama and not yet stored. The constructor
 * gives it a fresh id, the current person's mark and the clicked 3D point. It then opens the
 * remark selected and in edit mode, with an empty object card, and takes sticker colours from the
 * type's configuration. Cancelling before the first Save closes the remark and reports the cancel
 * to the remarks list; after a Save, Cancel reloads the card instead.
 */
using System;
using System.Linq;
using System.Windows.Media.Media3D;
using Welletec.Pilot.Camera360.Extensions;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.ObjectCard;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.Camera360.Panorama
{
    internal class NewPanoramaRemarkViewModel : PanoramaRemarkViewModelBase
    {
        private bool _isSaved;

        public NewPanoramaRemarkViewModel(IType type, Point3D point3D, IDataObject parent,
            ICameraRemarksModifier modifier, IObjectsRepository repository, IRemarksListUpdater remarksListUpdater,
            IObjectCardControlProvider cardProvider, ITypeConfigurationParser typeConfigurationParser,
            ITransitionManager transitionManager)
            : base(modifier, repository, remarksListUpdater, cardProvider, transitionManager, parent.Id, type)
        {
            _isSaved = false;

            // Must run before the card is requested, because it assigns the Id passed to
            // GetObjectCardControl.
            FillRemarkData(point3D, repository);
            SetRemarkColorMap(typeConfigurationParser);
            IsEditMode = true;
            IsOpen = true;
            ObjectCard = _cardProvider.GetObjectCardControl(Id, type, parent.Id,
                new System.Collections.Generic.Dictionary<string, object>());
        }
        protected override bool CanDeleteRemark()
        {
            return true;
        }

        protected override void Cancel()
        {
            // Outside edit mode there is nothing to discard.
            if (!IsEditMode)
                return;

            base.Cancel();
            if (_isSaved)
                ReloadObjectCard();
            else
            {
                IsOpen = false;
                _remarksListUpdater.OnRemarkCancel(Id);
            }
        }

        protected override void Save()
        {
            base.Save();
            _isSaved = true;
        }

        private void FillRemarkData(Point3D point3D, IObjectsRepository repository)
        {
            var currentPerson = repository.GetCurrentPerson();
            Mark = XpsAnnotationsHelper.GetMark(currentPerson.DisplayName);
            Id = Guid.NewGuid();
            Position = point3D;
            IsSelected = true;
        }

        private void SetRemarkColorMap(ITypeConfigurationParser typeConfigurationParser)
        {
            if (!typeConfigurationParser.TryParseRemarksConfiguration(_type.Configuration, out var remarksConfiguration))
                return;

            // When the configuration cannot be parsed or lists none of the standard kinds,
            // _panoramaRemarkColorMap is left as it was.
            if (!remarksConfiguration.Kinds.ContainsStandardKind())
                return;

            var pointKind = remarksConfiguration.Kinds.FirstOrDefault(k => k.Kind == "PointStickyNote");
            // Both colours come from the PointStickyNote kind; when that kind is absent, null is
            // passed for each.
            _panoramaRemarkColorMap = new RemarkStickerColorMap(pointKind?.ColorHex, pointKind?.ColorHex);
        }
    }
}
