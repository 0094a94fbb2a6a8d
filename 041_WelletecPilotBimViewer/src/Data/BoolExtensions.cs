namespace Welletec.Pilot.BimViewer.Data
{
    internal static class BoolExtensions
    {
        /// <summary>
        /// A flag as the integer attribute it is stored in: 1 for true, 0 for false.
        /// </summary>
        public static int ToInt(this bool value)
        {
            return value ? 1 : 0;
        }
    }
}
