/*
 * Represents one entry in the relations list. It is built from a proxy data object whose single
 * relation points at the attached target. Update loads that target from the repository, fills the
 * icon, title, attachment date and creator text, notifies all properties and asks the parent view
 * model to refresh. Update can be called again with a new proxy to reload the entry.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Converters;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectProperties
{
	public class ObjectRelationItem: PropertyChangedBase
	{
		private readonly IObjectsRepository _repository;
		private readonly IContextThreadDispatcher _dispatcher;
		private IDataObject _source;
		private IDataObject _proxyDataObject;
		private IRelationsViewModel _parentViewModel;

		public bool IsSecret { get; set; }

		public bool IsDeleted { get; set; }

		public ImageSource Icon { get; set; }

		public string Title { get; set; }

		public string AttachedDateText { get; set; }

		public string CreatorText { get; set; }

		/// <summary>
		/// This is the proxy object's id, not the target's.
		/// </summary>
		public Guid? Id => _proxyDataObject?.Id;

		public IDataObject ProxyDataObject => _proxyDataObject;

		public ObjectRelationItem(IDataObject proxyDataObject, IObjectsRepository repository, IContextThreadDispatcher dispatcher, IRelationsViewModel parentViewModel)
		{
			_repository = repository;
			_dispatcher = dispatcher;
			_parentViewModel = parentViewModel;
			_proxyDataObject = proxyDataObject;
			// Update is started without awaiting, so Title, Icon and the texts stay null until the
			// target has loaded.
			Update(proxyDataObject);
		}

		public async Task Update(IDataObject proxyDataObject)
		{
			// Single() throws unless the proxy has exactly one relation.
			var source = await _repository.GetObjectAsync(proxyDataObject.Relations.Single().TargetId, _dispatcher);
			_source = source;
			_proxyDataObject = proxyDataObject;
			IsSecret = _source.IsSecret;
			// Creation time is converted to local time and shown with the "g" pattern, the short
			// date and time of the current culture.
			AttachedDateText = $"{Properties.Resources.AttachmentDate} {proxyDataObject.Created.ToLocalTime():g}";
			Icon = GetIcon(_source);
			Title = _source.DisplayName;
			CreatorText = $"{proxyDataObject.Created.ToLocalTime():g} {proxyDataObject.Creator.DisplayName}";
			NotifyOfAllPropertiesChanged();
			_parentViewModel.RefreshView();
		}

		/// <summary>
		/// Files get their icon from a file-type lookup by display name; other types get an image
		/// converted from the SVG icon bytes of the loaded target's type.
		/// </summary>
		public ImageSource GetIcon(IDataObject source)
		{
			if (source.Type.Name == "File")
			{
				return FileTypeDescription.GetFileTypeDescription(source.DisplayName).Icon ;
			}

			return ByteImageConverter.Convert(_source.Type.SvgIcon);
		}

		/// <summary>
		/// Returns Title, which is null before the target has loaded.
		/// </summary>
		public override string ToString()
		{
			return Title;
		}
	}
}
