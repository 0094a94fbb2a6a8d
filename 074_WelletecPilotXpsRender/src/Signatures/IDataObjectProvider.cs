/*
 * Gives the signing code the source object and its SDK data object, and loads a file by id as a
 * stream asynchronously.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK;
using System;
using System.Threading.Tasks;
using System.IO;
using Welletec.Pilot.XpsRender.External;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.XpsRender.Signatures
{
	public interface IDataObjectProvider
	{
		INObject GetSoueceObject();
		IDataObject GetDataObject();
        Task<Stream> LoadDataObjectsFileAsync(Guid fileId);
	}
}
