namespace Welletec.Pilot.BimServer.ParserCloudPoints
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Ресурсы для конвертации облаков точек: лимит памяти и степень параллелизма.
    /// Значения можно переопределить переменными окружения.
    /// Общий префикс: PILOT_BIM_…
    /// </summary>
    internal static class PointCloudResources
    {
        /// Лимит памяти в мегабайтах (целое положительное число).
        /// Если не задана или некорректна — берётся TotalAvailableMemoryBytes.
        public const string MemoryLimitVariable = "PILOT_BIM_POINTCLOUD_MEMORY_LIMIT_MB";

        /// Число потоков (целое положительное число).
        /// Если не задана — берётся Environment.ProcessorCount.
        public const string ThreadsVariable = "PILOT_BIM_POINTCLOUD_THREADS";

        private const long MB = 1024 * 1024;
        private const long MaxCacheSize = 5L * 1024 * 1024 * 1024; // 5 GB
        private const long MinCacheSize = 256L * 1024 * 1024;      // 256 MB

        private const int MemoryPerCacheSize = 3;
        private const long FixedReserve = 2L * 1024 * 1024 * 1024;
        private const long ReservePerThread = 64L * 1024 * 1024;   // 64 МБ на поток
        private const double ReservePerPoint = 0.75;

        /// <summary>
        /// Read once at type initialization; later changes to the variable are ignored.
        /// </summary>
        public static readonly int DegreeOfParallelism = ReadPositiveInt(ThreadsVariable)
                                                         ?? Environment.ProcessorCount;

        public static long GetMemoryLimit()
        {
            var limitInMB = ReadPositiveInt(MemoryLimitVariable);
            if (limitInMB == null)
                return GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;

            // limitInMB is multiplied by a long, so large megabyte values do not overflow int.
            return limitInMB.Value * MB;
        }

        /// <param name="memoryLimit">Бюджет памяти, например из GetMemoryLimit.</param>
        /// <param name="pointCount">Число точек в облаке.</param>
        public static long GetCacheSize(long memoryLimit, long pointCount)
        {
            // A negative point count is treated as zero.
            long avgPointsPerGB = Math.Max(0, pointCount);
            // Fixed, per-thread and per-point reserves (0.75 byte per point) come off the budget,
            // and a third of the rest goes to the cache. Example: 8 GB budget, 8 threads,
            // 1,000,000 points gives (8192 − 2048 − 512 MB − 750,000 bytes) / 3 ≈ 1877 MB.
            var cachSize = (memoryLimit - FixedReserve - ReservePerThread * DegreeOfParallelism  - (long)(avgPointsPerGB * ReservePerPoint)) / MemoryPerCacheSize;

            // The clamp can return 256 MB even when the reserves exceed the budget, so the result
            // is not bounded by memoryLimit.
            return Math.Clamp(cachSize, MinCacheSize, MaxCacheSize);
        }

        private static int? ReadPositiveInt(string variable)
        {
            // An empty, non-numeric, zero or negative value gives null, so the caller falls back
            // to its default.
            return int.TryParse(Environment.GetEnvironmentVariable(variable), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)
                   && value > 0
                ? value
                : null;
        }
    }
}
