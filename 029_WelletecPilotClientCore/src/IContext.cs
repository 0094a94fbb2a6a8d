/*
 * IContext adds a projections repository and an initialization flag and event to the file-loading
 * and file-storage accessors of IFileContext.
 */
using System;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.LocalStorage;

public interface IContext : IFileContext
{
    event EventHandler Initialized;
    bool IsInitialized { get; }
    IProjectionsRepository GetRepository();
}

public interface IFileContext
{
    IFileLoadOperationFactory GetFileLoadOperationFactory();
    IFileStorage GetFileStorage();
}
