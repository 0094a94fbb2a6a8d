/*
 * Handles one INChange of a DObject asynchronously, with the metadata storage and changeset data
 * passed in.
 */
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
  internal interface ISpecificChangeHandler
  {
    Task HandleAsync(DObject obj, INChange change, IMetadataStorage metadataStorage, INChangesetData changesetData);
  }
}
