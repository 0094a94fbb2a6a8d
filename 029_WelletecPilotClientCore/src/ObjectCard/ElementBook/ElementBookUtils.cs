using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Controls.Search;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration.ElementBook;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.ClientCore.ObjectCard.ElementBook
{
	/// <summary>
	/// Element book attributes: an attribute whose value is a list of object ids taken from a book
	/// (the objects under the book's source object, of the book's element types). The links of an
	/// object's element book attributes are made here, with the title the book's string format
	/// gives each element (its plain title when the book has no format).
	/// </summary>
	public class ElementBookUtils : IElementBookUtils
	{
		private readonly IProjectionsRepository _repository;
		private readonly IContextThreadDispatcher _dispatcher;
		private readonly IAsyncObjectLoader _loader;

		public ElementBookUtils(IProjectionsRepository repository, IConnectionListener connectionListener, IContextThreadDispatcher dispatcher)
		{
			_repository = repository ?? throw new ArgumentNullException(nameof(repository));
			_dispatcher = dispatcher;
			_loader = new AsyncObjectLoader(repository, connectionListener, dispatcher, OperationPriority.Low);
		}

		/// <summary>
		/// Adds to result a link for each element of each element book attribute of the object shown
		/// in lists; the listener hears of the linked objects' changes. Popup commands are attached
		/// when enabled here and by the book.
		/// </summary>
		public async Task CreateElementBookLinks(
			IObject storageItem,
			IList<DelegateCommand<object>> popupCommands,
			IObjectsListener objectsListener,
			IList<ElementBookLinkItem> result,
			bool enablePopupCommands = true)
		{
			if (storageItem?.Type == null)
				return;

			foreach (var attribute in storageItem.Type.Attributes)
			{
				var description = attribute.ParsedConfiguration().ElementBookConfiguration?.Description;
				if (description == null || !description.ShowInListView)
					continue;

				DValue value;
				if (!storageItem.Attributes.TryGetValue(attribute.Name, out value) || !(value.Value is string[] ids))
					continue;

				var commands = enablePopupCommands && description.EnablePopupCommands ? popupCommands : null;
				foreach (var id in ids)
				{
					Guid targetId;
					if (!Guid.TryParse(id, out targetId))
						continue;

					var element = await _loader.LoadAsync(targetId);
					if (!CanCreateElementBookLinks(element, description, _repository))
						continue;

					var title = await GetEffectiveAttributeTitleAsync(_repository, _loader, element, description.StringFormat, 0, objectsListener);
					var link = new ElementBookLinkItem(targetId, title, commands, attribute);
					// The list is shown, so it is filled on the thread that shows it.
					if (_dispatcher != null)
						_dispatcher.BeginInvoke(() => result.Add(link));
					else
						result.Add(link);
				}
			}
		}

		/// <summary>
		/// An object is an element of the book when it stands (not in the recycle bin), is not the
		/// book's source itself and is of one of the book's element types (any type when the book
		/// names none).
		/// </summary>
		public static bool CanCreateElementBookLinks(IObject obj, ElementBookDescription description, IProjectionsRepository repository)
		{
			if (obj?.Type == null || description == null)
				return false;
			if (obj.IsInRecycleBin || obj.Id == description.Source)
				return false;
			return description.ElementsTypes == null
			       || description.ElementsTypes.Count == 0
			       || description.ElementsTypes.Contains(obj.Type.Name);
		}

		/// <summary>
		/// The filter with the link's element added as a term on its element book attribute
		/// ("→attribute TITLE: id;": the objects whose attribute holds the element), read back
		/// through the invariant (saved) form of the search context the filter was written in.
		/// </summary>
		public static ISearchExpression BuildElementBookExpression(ElementBookLinkItem linkItem, ISearchExpressionContext invariantContext, ISearchExpression filter)
		{
			var context = (SearchExpressionContextBase)invariantContext;
			var filterString = filter != null ? context.ToInvariantExpressionString(filter).TrimEnd() : string.Empty;
			var term = SearchTokenAliases.AttributeTokenAlias + SearchTokenAliases.WhitespaceAlias + linkItem.Attribute.Title
			           + SearchTokenAliases.AttributeWhitespaceAlias + linkItem.TargetId + SearchTokenAliases.EndAlias;
			var expressionString = string.IsNullOrEmpty(filterString) ? term : filterString + SearchTokenAliases.WhitespaceAlias + term;
			return context.ToLocalizedExpression(expressionString, context.SearchExpressionFactory);
		}

		/// <summary>
		/// The element's title by the book's string format over its attributes; the plain title
		/// when there is no format or the format gives nothing.
		/// </summary>
		public static string GetEffectiveAttributeTitle(IProjectionsRepository repository, IObject obj, string stringFormat, int depth)
		{
			if (obj == null)
				return string.Empty;
			if (string.IsNullOrEmpty(stringFormat))
				return obj.Title;

			var attributes = obj.Attributes.ToDictionary(a => a.Key, a => a.Value?.Value);
			var title = stringFormat.Format(attributes, CultureInfo.InvariantCulture);
			return string.IsNullOrEmpty(title) ? obj.Title : title;
		}

		/// <summary>
		/// As GetEffectiveAttributeTitle, for an element that may still be loading; the listener,
		/// when given, hears of the element's changes (its title may change).
		/// </summary>
		public static Task<string> GetEffectiveAttributeTitleAsync(IProjectionsRepository repository, IAsyncObjectLoader loader, IObject obj, string stringFormat, int depth, IObjectsListener objectsListener)
		{
			if (obj != null && objectsListener != null)
				repository.Subscribe(new[] { obj.Id }, objectsListener);
			return Task.FromResult(GetEffectiveAttributeTitle(repository, obj, stringFormat, depth));
		}
	}
}
