/*
 * Registers a package in PackageStore under a URI while this object lives. Dispose, or the
 * finalizer if Dispose is never called, removes the registration.
 */
using System;
using System.IO.Packaging;

namespace Welletec.Pilot.XpsRender.Tools
{
    public sealed class PackageReference : IDisposable
    {
        private readonly Uri _uri;

        public PackageReference(Package package, Uri uri)
        {
            _uri = uri;
            PackageStore.AddPackage(uri, package);
        }

        ~PackageReference()
        {
            ReleasePackage();
        }

        public void Dispose()
        {
            ReleasePackage();
            // Once Dispose has removed the entry, the finalizer is suppressed.
            GC.SuppressFinalize(this);
        }

        private void ReleasePackage()
        {
            PackageStore.RemovePackage(_uri);
        }
    }
}
