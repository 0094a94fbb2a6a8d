/*
 * Removes the current person from the subscriber list of every selected object node that lists
 * them, collecting the edits in one repository modifier that is applied once at the end.
 */
using System;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools.Commands;

namespace Welletec.Pilot.Client.Controls.Commands
{
	class UnsubscribeToChangesCommand : SimpleCommand
	{
		readonly Func<INodeViewModel[]> _selectedNodes;
		readonly ProjectionsRepository.IContextWrapper _context;

		public UnsubscribeToChangesCommand(Func<INodeViewModel[]> selectedNodes, ProjectionsRepository.IContextWrapper context)
		{
			_selectedNodes = selectedNodes;
			_context = context;
		}

		public override void Execute()
		{
			var repository = _context.GetRepository();
			var modifier = repository.NewModifier(MergeChangePolicy.LoadToQueue);
			var personId = repository.CurrentPerson().Id;
			// The selection delegate is read only when the command runs, and selected nodes that
			// are not object nodes are skipped.
			foreach (var node in _selectedNodes().OfType<IObjectNodeViewModel>())
			{
				if (node is null) continue;
				if (node.StorageItem.Subscribers.Contains(personId))
				{
					modifier.EditObject(node.StorageItem.Source).RemoveSubscriber(personId);
				}
			}
			// Applied once after the loop, even when no node needed an edit.
			modifier.Apply();
		}
	}
}
