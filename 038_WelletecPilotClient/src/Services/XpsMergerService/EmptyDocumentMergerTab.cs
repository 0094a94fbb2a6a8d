/*
 * A merger tab whose SaveToAsync completes at once without touching the path.
 * DocumentMergerService returns these.
 */
using System.Threading.Tasks;
using Welletec.Pilot.ClientCore;

namespace Welletec.Pilot.Client.Services.XpsMergerService
{
    public class EmptyDocumentMergerTab : IDocumentMergerTab
    {
        public Task SaveToAsync(string filepath)
        {
            return Task.CompletedTask;
        }
    }
}
