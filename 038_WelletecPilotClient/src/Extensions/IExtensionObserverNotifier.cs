/*
 * Reports extension progress: a loading title, a loaded id with its install folder, and services
 * of any type T for an extension id.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.Extensions
{
    public interface IExtensionObserverNotifier
    {
        void Notify<T>(IEnumerable<T> services, Guid extensionId);
        void Loaded(Guid extensionId, string installFolder);
        void Loading(string extensionTitle);
    }
}
