namespace Welletec.Pilot.BimServer.ParserCloudPoints.E57
{
    /// <summary>
    /// A growing buffer of one E57 point property's values, consumed from the front in blocks.
    /// </summary>
    interface IValueBuffer
    {
        int Count { get; }

        /// <summary>Takes the first n values out of the buffer.</summary>
        System.Array Consume(int n);
    }
}
