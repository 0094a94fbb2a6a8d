/*
 * SaveToAsync returns an already completed task and writes nothing to the path.
 */
using Welletec.Pilot.ClientCore;
using System.Threading.Tasks;
using System.Windows;

namespace Welletec.Pilot.Client.Services.XpsMergerService
{
    public class DocumentMergerTab : IDocumentMergerTab
	{
		public Task SaveToAsync(string filepath)
		{
			return Task.CompletedTask;
		}
	}
}
