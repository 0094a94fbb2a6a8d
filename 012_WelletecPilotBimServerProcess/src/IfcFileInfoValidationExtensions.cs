/****************************************************
 * В этом классе будут хранится методы расширенияя для класса IfcFileChangeInfo
 * в которых должна быть проверка уровней вложенности. Если условие на вложенность не соблюдено, выбрасывается ошибка.
 * *******************************************************/
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process
{
    /// <summary>
    /// Every method returns the instance it was given, so calls chain as in
    /// info.HasProject().ProjectIsAlive(); BimProcess calls HasProject alone and catches its
    /// exception.
    /// </summary>
    public static class IfcFileInfoValidationExtensions
    {
        public static IFileChangeInfo HasProject(this IFileChangeInfo changeInfo)
        {
            ValidationExtensions.IsProjectExists(changeInfo.Project, changeInfo.FileName);
            return changeInfo;
        }
        public static IFileChangeInfo ProjectIsAlive(this IFileChangeInfo changeInfo)
        {
            ValidationExtensions.IsProjectAlive(changeInfo.Project, changeInfo.FileName);
            return changeInfo;
        }

        public static IFileChangeInfo HasCoordinationModel(this IFileChangeInfo changeInfo)
        {
            ValidationExtensions.IsCoordinationModelExists(changeInfo.CoordinationModel, changeInfo.FileName);
            return changeInfo;
        }

        public static IFileChangeInfo CoordinationModelIsAlive(this IFileChangeInfo changeInfo)
        {
            ValidationExtensions.IsCoordinationModelAlive(changeInfo.CoordinationModel, changeInfo.FileName);
            return changeInfo;
        }

        public static IFileChangeInfo HasModelPart(this IFileChangeInfo changeInfo)
        {
            ValidationExtensions.IsModelPartExists(changeInfo.ModelPart, changeInfo.FileName);
            return changeInfo;
        }
        public static IFileChangeInfo ModelPartIsNull(this IFileChangeInfo changeInfo)
        {
            // Fails when a model part is already set; a null part passes.
            if (changeInfo.ModelPart != null)
                throw new Exception($"Model part for file {changeInfo.FileName} already exists");
            return changeInfo;
        }
        public static IFileChangeInfo ModelPartIsAlive(this IFileChangeInfo changeInfo)
        {
            // The recycle bin check runs first, and its return value is passed to the deletion
            // check together with the same file name.
            ValidationExtensions.IsModelPartNotDeleted(ValidationExtensions.IsModelPartNotInRecycleBin(changeInfo.ModelPart, changeInfo.FileName), changeInfo.FileName);
            return changeInfo;
        }

        public static IFileChangeInfo HasIfcObject(this IFileChangeInfo changeInfo)
        {
            ValidationExtensions.IsIfcObjectExists(changeInfo.IfcObject, changeInfo.FileName);
            return changeInfo;
        }

        public static IFileChangeInfo IfcObjectIsAlive(this IFileChangeInfo changeInfo)
        {
            // The same two-step order as ModelPartIsAlive, applied to the file object.
            ValidationExtensions.IsIfcObjectNotDeleted(ValidationExtensions.IsIfcObjectNotInRecycleBin(changeInfo.IfcObject, changeInfo.FileName), changeInfo.FileName);
            return changeInfo;
        }

        public static IFileChangeInfo IfcFileHasNonZeroSize(this IFileChangeInfo changeInfo)
        {
            // IfcFile must be set before this call; only a size of exactly zero raises
            // IfcFileZeroSizeException.
            if (changeInfo.IfcFile.Size == 0)
            {
                throw new IfcFileZeroSizeException($"Unable to process file \"{changeInfo.FileName}\". File size is zero.");
            }

            return changeInfo;
        }
    }
}
