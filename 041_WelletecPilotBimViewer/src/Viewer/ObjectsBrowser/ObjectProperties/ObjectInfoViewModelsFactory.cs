/*
 * Creates the child view models of the object information panel from shared services. The
 * properties and materials view models read the same attribute and compared-version sources and
 * the same compare-mode flag, and differ only in the material flag. The coordination view model
 * reads coordination attributes, never enters compare mode, and is the only one given a delegate
 * to apply edits.
 */
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data.BimModelSource;
using Welletec.Pilot.BimViewer.Viewer.MainView;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectProperties
{
	internal class ObjectInfoViewModelsFactory : IObjectInfoViewModelsFactory
	{
		private readonly ICoordinationModel _coordinationModel;
		private readonly IDialogService _dialogService;
		private readonly IObjectModifier _modifier;
		private readonly IObjectsRepository _repository;
		private readonly IMainViewModel _mainViewModel;

		public ObjectInfoViewModelsFactory(ICoordinationModel coordinationModel, IDialogService dialogService, IObjectModifier modifier, IObjectsRepository repository, IMainViewModel mainViewModel)
		{
			_coordinationModel = coordinationModel;
			_dialogService = dialogService;
			_modifier = modifier;
			_repository = repository;
			_mainViewModel = mainViewModel;
		}

		public ObjectInfoRelationsViewModel CreateRelationsViewModel()
		{
			 return new ObjectInfoRelationsViewModel(_coordinationModel, _dialogService, _modifier, _repository, _mainViewModel);
		}

		public ObjectInfoPropertiesViewModel CreatePropertiesViewModel()
		{
			// Compare mode is read through a lambda, so each query sees the model's current state;
			// the null last argument means no apply delegate.
			var attributeProvider = new AttributeProvider(
				_coordinationModel.GetNodeAttributes,
				_coordinationModel.GetNodeAttributesForComparedVersion,
				() => _coordinationModel.InCompareMode,
				null);
			return new ObjectInfoPropertiesViewModel(attributeProvider,false);
		}

		public ObjectInfoPropertiesViewModel CreateMaterialsViewModel()
		{
			var attributeProvider = new AttributeProvider(
				_coordinationModel.GetNodeAttributes,
				_coordinationModel.GetNodeAttributesForComparedVersion,
				() => _coordinationModel.InCompareMode,
				null);
			return new ObjectInfoPropertiesViewModel(attributeProvider, true);
		}

		public ObjectInfoPropertiesViewModel CreateCoordinationViewModel()
		{
			// With no compared-version source and compare mode fixed to false,
			// UpdatePropertiesForNode always takes the plain FillProperties path; applied edits go
			// to ApplyNodeCoordinationAttributesChanges.
			var attributeProvider = new AttributeProvider(
				_coordinationModel.GetNodeCoordinationAttributes,
				null,
				() => false,
				(node, editedAttributes) => _coordinationModel.ApplyNodeCoordinationAttributesChanges(node, editedAttributes));
			return new ObjectInfoPropertiesViewModel(attributeProvider, false);
		}
	}
}
