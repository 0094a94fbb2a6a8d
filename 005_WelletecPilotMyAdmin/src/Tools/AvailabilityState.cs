namespace Welletec.Pilot.MyAdmin.Tools
{
    /// <summary>
    /// Indicates the availability state of a resource associated with context.
    /// </summary>
    public enum AvailabilityState
    {
        /// <summary>
        /// None
        /// </summary>
        None,
        /// <summary>
        /// An operation associated with the current context is not required  to be connected to the remote resource
        /// </summary>
        NoConnectionRequired,
        /// <summary>
        /// The required operation is not supported
        /// </summary>
        NotSupported,
        /// <summary>
        /// Resource is being connecting
        /// </summary>
        Connecting,
        /// <summary>
        /// Resource is connected
        /// </summary>
        Connected,
        /// <summary>
        /// There was an error
        /// </summary>
        Error,
    }
}
