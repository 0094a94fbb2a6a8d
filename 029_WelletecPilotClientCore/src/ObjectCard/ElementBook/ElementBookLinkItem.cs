using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.ClientCore.ObjectCard.ElementBook
{
	/// <summary>
	/// One link of an element book attribute as the lists and cards show it: the object it points
	/// at, the attribute that holds it, the title shown for it and the popup commands (search by
	/// the link, go to its object), which take the item itself as their parameter.
	/// </summary>
	public class ElementBookLinkItem : PropertyChangedBase
	{
		private string _title;

		public ElementBookLinkItem(Guid targetId, string title, IList<DelegateCommand<object>> popupCommands, INAttribute attribute)
		{
			TargetId = targetId;
			Attribute = attribute;
			_title = title;
			// No commands means a plain link without a popup.
			PopupCommands = popupCommands ?? new List<DelegateCommand<object>>();
		}

		public Guid TargetId { get; }

		public INAttribute Attribute { get; }

		/// <summary>
		/// The title may arrive later than the item (it is read from the target object once that
		/// loads), so a change is announced.
		/// </summary>
		public string Title
		{
			get { return _title; }
			set
			{
				if (_title == value)
					return;
				_title = value;
				NotifyOfPropertyChange(nameof(Title));
			}
		}

		public IList<DelegateCommand<object>> PopupCommands { get; }

		public override string ToString()
		{
			return Title;
		}
	}
}
