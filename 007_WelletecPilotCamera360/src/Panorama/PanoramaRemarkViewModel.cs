/*
 * Backs one panorama remark for display and editing. The constructor stores the remark and its
 * snapshot version first, then may set a sticker colour map from the type configuration, reads the
 * remark's mark and 3D position, and reloads its object card. The stored remark and version must
 * be set before FillRemarkData, because it reads both. Deleting is allowed only when the current
 * user holds both delete and attribute-edit rights, and cancelling an edit reloads the card.
 */
using Welletec.Pilot.SDK;
using AccessLevel = Welletec.Pilot.DataClasses.AccessLevel;
using Welletec.Pilot.Camera360.Extensions;
using Welletec.Pilot.SDK.ObjectCard;
using System.Linq;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.Camera360.Panorama
{
    internal class PanoramaRemarkViewModel : PanoramaRemarkViewModelBase
    {
        private readonly System.DateTime _version;

        public PanoramaRemarkViewModel(
            IDataObject remark,
            ICameraRemarksModifier modifier,
            IObjectsRepository repository,
            IRemarksListUpdater remarksListUpdater,
            IObjectCardControlProvider cardProvider,
            ITypeConfigurationParser typeConfigurationParser,
            ITransitionManager transitionManager,
            System.DateTime version) :
            base(modifier, repository,remarksListUpdater, cardProvider, transitionManager, remark.ParentId, remark.Type)
        {
            _version = version;
            _remarkObject = remark;
            Id = remark.Id;
            
            SetRemarkColorMap(typeConfigurationParser);
            FillRemarkData();
            ReloadObjectCard();
        }

        public bool CanSaveRemark
        {
            get { return CanSave(); }
        }

        protected override bool CanDeleteRemark()
        {
            var person = _repository.GetCurrentPerson();
            var permissions = _repository.GetCurrentAccess(_remarkObject.Id, person.Id);
            // HasFlag with combined flags is true only when the user holds both rights.
            return permissions.HasFlag(AccessLevel.Delete | AccessLevel.EditAttributes);
        }

        protected override void Cancel()
        {
            // Outside edit mode there is nothing to undo, so neither the base cancel nor the card
            // reload runs.
            if (!IsEditMode)
                return;

            base.Cancel();

            ReloadObjectCard();
        }

        private void FillRemarkData()
        {
            // The annotation data may be null; the null-conditional reads then pass null to the
            // deserializer and leave Mark null.
            var data = _remarkObject.GetAnnotationData(_version);

            var point3D = PanoramaRemarkSerializer.DeserializeData(data?.Data);

            Mark = data?.Mark;
            Position = point3D;
        }

        private void SetRemarkColorMap(ITypeConfigurationParser typeConfigurationParser)
        {
            // When the configuration does not parse or lists no standard kind, the colour map is
            // left untouched.
            if (!typeConfigurationParser.TryParseRemarksConfiguration(_remarkObject.Type.Configuration, out var remarkConfig)) 
                return;
            if (!remarkConfig.Kinds.ContainsStandardKind()) 
                return;
            // Both colours of the map come from the PointStickyNote kind; if no kind has that
            // name, the map is built with null colours.
            var remarkKind = remarkConfig.Kinds.FirstOrDefault(k => k.Kind == "PointStickyNote");
            _panoramaRemarkColorMap = new RemarkStickerColorMap(remarkKind?.ColorHex,
                remarkKind?.ColorHex);
        }
    }
}
