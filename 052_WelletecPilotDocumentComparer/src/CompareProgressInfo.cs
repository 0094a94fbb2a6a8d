namespace Welletec.Pilot.DocumentComparer
{
    /// <summary>
    /// Progress of one comparison: steps done of the steps announced so far.
    /// </summary>
    public struct CompareProgressInfo
    {
        public CompareProgressInfo(int done, int total)
        {
            Done = done;
            Total = total;
        }

        public int Done { get; }

        public int Total { get; }
    }
}
