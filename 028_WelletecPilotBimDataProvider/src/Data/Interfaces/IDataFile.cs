/*
 * Describes a stored data file by id, size, MD5 text, name and three timestamps, with an untyped
 * Source object beside them.
 */
using System;

namespace Welletec.Pilot.Bim.DataProvider.Data.Interfaces
{
    public interface IDataFile
    {
        Guid Id { get; }
        
        long Size { get; }
        
        string Md5 { get; }

        string Name { get; }
        
        DateTime Modified { get; }
        
        DateTime Created { get; }
        
        DateTime Accessed { get; }

        object Source { get; }
    }
}
