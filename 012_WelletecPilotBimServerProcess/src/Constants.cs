/*
 * Holds a numeric code and the lower-case file extensions that the name checks in
 * DataObjectExtensions compare against.
 */
namespace Welletec.Pilot.BimServer.Process
{
    internal class Constants
    {
        public const int LICENSE_CODE = 91;
        /// <summary>
        /// All extensions are lower case with a leading dot, matching the lower-cased file names
        /// they are compared with.
        /// </summary>
        public const string IFC_FILE_EXTENSION = ".ifc";
        public const string STP_FILE_EXTENSION = ".stp";
        public const string STEP_FILE_EXTENSION = ".step";
        public const string SAT_FILE_EXTENSION = ".sat";
        public const string JT_FILE_EXTENSION = ".jt";
        public const string STL_FILE_EXTENSION = ".stl";
        public const string IGS_FILE_EXTENSION = ".igs";
        public const string IGES_FILE_EXTENSION = ".iges";
        public const string LAZ_FILE_EXTENSION = ".laz";
        public const string LAS_FILE_EXTENSION = ".las";
        public const string E57_FILE_EXTENSION = ".e57";
        public Constants()
        {
        }
    }
}
