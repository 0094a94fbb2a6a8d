/*
 * Declares a file-import contract. One ImportFile overload takes an ImportFile description, and
 * the other takes a path, a name and a signature flag. Both return a Guid and accept optional
 * created, modified and accessed timestamps.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.EnterpriseFeatures.ProjectImport
{
	public interface IFileImporter
	{
		Guid ImportFile(Guid objectId, bool create, ImportFile file, IModifier modifier, DateTime? created, DateTime? modified, DateTime? accessed);
		string GetFilePathOrThrow(string fileName, string relativePath = null);
		bool HasOldSignatures(string filePath);
		Guid ImportFile(Guid objectId, string filePath, string fileName, bool hasSignatures, IModifier modifier, DateTime? created, DateTime? modified, DateTime? accessed);
		DocumentInfo GetDocument(string relativePath, string locationName);
		/// <summary>
		/// Takes an old Md5 together with the relative path and location name that GetDocument also
		/// accepts.
		/// </summary>
		bool IsNeedCreateNewVersion(Md5 oldFileMd5, string relativePath, string locationName);
	}
}
