/*
 * Carries the outcome of an extension install action, either a specification on success or an
 * exception on failure. Each constructor sets only one of the two.
 */
using System;

namespace Welletec.Pilot.Client.Extensions
{
    internal class ExtensionInstallActionCompletedEventArgs : EventArgs
    {
        private readonly ExtensionSpecification _specification;

        public Exception Error { get; private set; }

        public ExtensionSpecification Specification
        {
            get
            {
                // Reading Specification after a failure throws with Error as the inner exception,
                // so handlers should check Error first.
                if (Error != null)
                {
                    throw new InvalidOperationException(
                        "An error occured while executing the ExtensionInstallAction", Error);
                }
                return _specification;
            }
        }

        public ExtensionInstallActionCompletedEventArgs(ExtensionSpecification specification)
        {
            _specification = specification;
        }

        /// <summary>
        /// Leaves the specification null.
        /// </summary>
        public ExtensionInstallActionCompletedEventArgs(Exception error)
        {
            Error = error;
        }
    }
}
