/*
 * Callback contract for reporting started import elements and exceptions.
 */
using System;

namespace Welletec.Pilot.EnterpriseFeatures.ProjectImport
{
	internal interface IImportProcessListener
	{
		void NextElementStarted();
		void ExceptionOccured(Exception ex);
	}
}
