namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Tells a result listener where a batch of results came from.
    /// </summary>
    public enum LoadResultKind
    {
        /// <summary>Read in answer to a request.</summary>
        Loaded,
        /// <summary>New items that appeared since the last load.</summary>
        Added,
        /// <summary>Items that were already delivered and have changed.</summary>
        Updated,
        /// <summary>Found in the local store.</summary>
        Local,
        /// <summary>Found on the server.</summary>
        Remote,
        /// <summary>Marks the end of the results of a request; carries no items of its own.</summary>
        Sentinel
    }
}
