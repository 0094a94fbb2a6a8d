/*
 * Implements the styles-holder contract as a no-op: task methods finish at once, lookups and
 * factories return null, style state is empty and cache queries miss. It keeps no state, so its
 * members can be called in any order and repeated with no effect.
 */
using Welletec.Pilot.Bim.SDK.Search;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Viewer.BimStyles;
using Welletec.Pilot.BimViewer.Viewer.BrowserControl;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.BimViewer.Reports
{
	public class BimStylesHolderForReports : IBimStylesHolder
	{
		/// <summary>
		/// Always reports Guid.Empty, as no coordination model is held.
		/// </summary>
		public Guid CoordinationModelId => Guid.Empty;
		
		public Task ApplyStyleAsync(List<BimStyle> style)
		{
			return Task.CompletedTask;
		}

		public Task ApplyStyleSettingAsync(KeyValuePair<Guid, (ColorS, bool)> search, bool apply)
		{
			return Task.CompletedTask;
		}

		public Task<Dictionary<IfcNodeId, (ColorS color, bool apply)>> StyleStateAsync()
		{
			// Each call builds a fresh empty dictionary, so callers that fill it never share
			// entries.
			return Task.FromResult(new Dictionary<IfcNodeId, (ColorS color, bool apply)>());
		}

		public void ChangeView()
		{
			
		}

		public void ClearCache()
		{
			
		}

		public BimStyle CreateEmptyStyle(Guid guid, Guid directoryId)
		{
			// Returns null rather than a style, so callers must null-check the result.
			return null;
		}

		public BimStyle CreateStyle(IDataObject source, bool subscribe)
		{
			return null;
		}

		public Task DisableStyleAsync(List<BimStyle> style)
		{
			return Task.CompletedTask;
		}

		public bool GetIfcObjectStyleFromCache(IfcNodeId nodeId, out ColorS color, out bool enabled)
		{
			color = null;
			enabled = true;
			// Reports a cache miss; color stays null, so callers should test the result before
			// using it.
			return false;
		}

		public BimStyle GetStyle(Guid id)
		{
			return null;
		}

		public Task HideAllStylesAsync()
		{
			return Task.CompletedTask;
		}

		public Task InitializeStylesAsync(IDataObject coordinationModel, IModelSearchService modelSearchService)
		{
			return Task.CompletedTask;
		}

		public void SetStyleInterfaces(IBimStylesTypeProvider typeProvider, IBrowserCommandSource browserCommandSource)
		{
			
		}

		public Task ShowAllStylesAsync()
		{
			return Task.CompletedTask;
		}

		public Task SubscribeChanges(IDataObject coordinationModel, CancellationToken ct)
		{
			return Task.CompletedTask; 
		}

	}
}
