namespace Welletec.Pilot.DocumentComparer.OverlayEngine
{
    /// <summary>
    /// Найденное место образца в окне поиска.
    /// </summary>
    public struct AreaMatch
    {
        /// <summary>
        /// Without a sub-pixel position (null) the precise position is the whole-pixel one.
        /// </summary>
        public AreaMatch(int x, int y, double score, double runnerUpScore, double? preciseX, double? preciseY)
        {
            X = x;
            Y = y;
            Score = score;
            RunnerUpScore = runnerUpScore;
            PreciseX = preciseX ?? x;
            PreciseY = preciseY ?? y;
        }

        public double PreciseX { get; }

        public double PreciseY { get; }

        /// <summary>
        /// Whole-pixel position in the search image, measured in its own pixels; LocateAsync
        /// divides it by the scale.
        /// </summary>
        public int X { get; }

        public int Y { get; }

        public double Score { get; }

        public double RunnerUpScore { get; }

        /// <summary>
        /// Совпадение достаточно сильное и заметно лучше следующего.
        /// </summary>
        public bool IsReliable => Score >= 0.35 && Score - RunnerUpScore >= 0.15;
    }
}
