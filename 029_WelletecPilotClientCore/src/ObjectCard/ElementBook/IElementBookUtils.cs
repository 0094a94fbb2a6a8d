/*
 * Declares an asynchronous builder of element-book links for a stored object, which writes into a
 * caller-supplied result list instead of returning one.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.ProjectionsRepository;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.ClientCore.ObjectCard.ElementBook
{
	public interface IElementBookUtils
	{
		Task CreateElementBookLinks(
			IObject storageItem,
			IList<DelegateCommand<object>> popupCommands,
			IObjectsListener objectsListener,
			IList<ElementBookLinkItem> result,
		    bool enablePopupCommands = true);
	}
}
