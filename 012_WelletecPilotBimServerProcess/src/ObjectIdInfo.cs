/*
 * Defines one exception type per failed check on a project, coordination model, model part or IFC
 * object, and guard extensions on INObject that throw them. A guard returns its argument unchanged
 * when the check passes, so calls chain, for example
 * obj.IsProjectExists(name).IsProjectAlive(name). Only the Exists guards test for null. The Alive
 * and Not* guards call IsInRecycleBin, IsDeleted and Id on the object without a null check of
 * their own, so they belong after the matching Exists guard. The optional fileName changes only
 * the message: with it the text names the file, and without it the text names the object's Id or
 * nothing.
 */
using System;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process
{
    /// <summary>
    /// Thrown by IsProjectExists. Like the other exception types here it carries only a message, so
    /// callers tell failures apart by type.
    /// </summary>
    public class ProjectIsNullException : Exception 
    {
        public ProjectIsNullException(string message) : base(message) { }
    }

    /// <summary>
    /// Thrown by IsProjectAlive for both the recycle-bin case and the permanently-deleted case;
    /// only the message tells them apart.
    /// </summary>
    public class ProjectDeletedException : Exception
    {
        public ProjectDeletedException(string message) : base(message) { }
    }

    public class CoordinationModelIsNullException : Exception
    {
        public CoordinationModelIsNullException(string message) : base(message) { }
    }
	
    public class CoordinationModelDeletedException : Exception
    {
        public CoordinationModelDeletedException(string message) : base(message) { }
    }
	
    public class ModelPartIsNullException : Exception
    {
        public ModelPartIsNullException(string message) : base(message) { }
    }

    /// <summary>
    /// Shared by IsModelPartNotDeleted and IsModelPartNotInRecycleBin, so one catch on this type
    /// covers both states.
    /// </summary>
    public class ModelPartIsDeletedException : Exception
    {
        public ModelPartIsDeletedException(string message) : base(message) { }
    }

    public class IfcObjectIsNullException : Exception
    {
        public IfcObjectIsNullException(string message) : base(message) { }
    }

    /// <summary>
    /// Shared by IsIfcObjectNotInRecycleBin and IsIfcObjectNotDeleted, so one catch covers both
    /// states.
    /// </summary>
    public class IfcObjectIsDeletedException : Exception
    {
        public IfcObjectIsDeletedException(string message) : base(message) { }
    }

    public class IfcFileZeroSizeException : Exception
    {
        public IfcFileZeroSizeException(string message) : base(message) { }
    }

    public static class ValidationExtensions
    {
        /// <summary>
        /// A null object with fileName "a.ifc" throws with a message naming a.ifc. With no file
        /// name the message is generic, since a null object has no Id to show.
        /// </summary>
        public static INObject IsProjectExists(this INObject sourceObject, string fileName = null)
        {
            if (sourceObject != null)
                return sourceObject;
                
            if (fileName != null)
                throw new ProjectIsNullException($"Project for file \"{fileName}\" cannot be null");
            throw new ProjectIsNullException($"Project cannot be null");
        }

        public static INObject IsProjectAlive(this INObject sourceObject, string fileName = null)
        {
            // Recycle bin is tested before permanent deletion, so an object that reports both
            // states gets the recycle-bin message.
            if (fileName != null)
            {
                if (sourceObject.IsInRecycleBin())
                    throw new ProjectDeletedException($"Project for file \"{fileName}\" is in the Recycle Bin");
                if (sourceObject.IsDeleted())
                    throw new ProjectDeletedException($"Project for file \"{fileName}\" is deleted permanently");
            }
            else
            {
                if (sourceObject.IsInRecycleBin())
                    throw new ProjectDeletedException($"Project \"{sourceObject.Id}\" is in the Recycle Bin");
                if (sourceObject.IsDeleted())
                    throw new ProjectDeletedException($"Project \"{sourceObject.Id}\" is deleted permanently");
            }
            return sourceObject;
        }

        public static INObject IsCoordinationModelExists(this INObject sourceObject, string fileName = null)
        {
            if (sourceObject != null)
                return sourceObject;
            
            if (fileName != null)
                throw new CoordinationModelIsNullException($"Coordination model for file \"{fileName}\" cannot be null");
            throw new CoordinationModelIsNullException($"Coordination model cannot be null");
        }

        /// <summary>
        /// Same order as IsProjectAlive: recycle bin first, then permanent deletion, each raising
        /// CoordinationModelDeletedException.
        /// </summary>
        public static INObject IsCoordinationModelAlive(this INObject sourceObject, string fileName = null)
        {
            if (fileName != null)
            {
                if (sourceObject.IsInRecycleBin())
                    throw new CoordinationModelDeletedException($"Coordination model for file \"{fileName}\" is in the Recycle Bin");
                if (sourceObject.IsDeleted())
                    throw new CoordinationModelDeletedException($"Coordination model for file \"{fileName}\" is deleted permanently");
            }
            else
            {
                if (sourceObject.IsInRecycleBin())
                    throw new CoordinationModelDeletedException($"Coordination model \"{sourceObject.Id}\" is in the Recycle Bin");
                if (sourceObject.IsDeleted())
                    throw new CoordinationModelDeletedException($"Coordination model \"{sourceObject.Id}\" is deleted permanently");
            }
            return sourceObject;
        }


        public static INObject IsModelPartExists(this INObject sourceObject, string fileName = null)
        {
            if (sourceObject != null)
                return sourceObject;
            
            if (fileName != null)
                throw new ModelPartIsNullException($"Model part for file \"{fileName}\" cannot be null");
            throw new ModelPartIsNullException($"Model part cannot be null");
        }

        /// <summary>
        /// Unlike the project and coordination-model checks, model parts test deletion and
        /// recycle-bin state in two separate guards, so a caller that needs both must chain both.
        /// </summary>
        public static INObject IsModelPartNotDeleted(this INObject sourceObject, string fileName = null)
        {
            if (fileName != null)
            {
                if (sourceObject.IsDeleted())
                    throw new ModelPartIsDeletedException($"Model part for file \"{fileName}\" is deleted permanently");
            }
            else
            {
                if (sourceObject.IsDeleted())
                    throw new ModelPartIsDeletedException($"Model part \"{sourceObject.Id}\" is deleted permanently");
            }
            return sourceObject;
        }

        public static INObject IsModelPartNotInRecycleBin(this INObject sourceObject, string fileName = null)
        {
            if (fileName != null)
            {
                if (sourceObject.IsInRecycleBin())
                    throw new ModelPartIsDeletedException($"Model part for file \"{fileName}\" is in the Recycle Bin");
            }
            else
            {
                if (sourceObject.IsInRecycleBin())
                    throw new ModelPartIsDeletedException($"Model part \"{sourceObject.Id}\" is in the Recycle Bin");
            }
            return sourceObject;
        }

        public static INObject IsIfcObjectExists(this INObject sourceObject, string fileName = null)
        {
            if (sourceObject != null)
                return sourceObject;
            
            if (fileName != null)
                throw new IfcObjectIsNullException($"Ifc object for file \"{fileName}\" cannot be null");
            throw new IfcObjectIsNullException($"Ifc object cannot be null");
        }

        /// <summary>
        /// IFC objects split the two state checks the same way model parts do, and both checks
        /// throw IfcObjectIsDeletedException.
        /// </summary>
        public static INObject IsIfcObjectNotInRecycleBin(this INObject sourceObject, string fileName = null)
        {
            if (fileName != null)
            {
                if (sourceObject.IsInRecycleBin())
                    throw new IfcObjectIsDeletedException($"Ifc object for file \"{fileName}\" is in the Recycle Bin");
            }
            else
            {
                if (sourceObject.IsInRecycleBin())
                    throw new IfcObjectIsDeletedException($"Ifc object \"{sourceObject.Id}\" is in the Recycle Bin");
            }
            return sourceObject;
        }

        public static INObject IsIfcObjectNotDeleted(this INObject sourceObject, string fileName = null)
        {
            if (fileName != null)
            {
                if (sourceObject.IsDeleted())
                    throw new IfcObjectIsDeletedException($"Ifc object for file \"{fileName}\" is deleted permanently");
            }
            else
            {
                if (sourceObject.IsDeleted())
                    throw new IfcObjectIsDeletedException($"Ifc object \"{sourceObject.Id}\" is deleted permanently");
            }
            return sourceObject;
        }
    }
}
