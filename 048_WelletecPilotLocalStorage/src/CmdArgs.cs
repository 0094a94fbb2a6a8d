/*
 * Reports whether the process was started with specific command-line flags. Each property reads
 * Environment.GetCommandLineArgs again on every access and checks for an exact, case-sensitive
 * match of a whole argument.
 */
using System;
using System.Linq;

namespace Welletec.Pilot.LocalStorage
{
    public static class CmdArgs
    {
        /// <summary>
        /// Tokens are matched exactly as written, so a form such as "-fixIndex" or "FixIndex" does
        /// not set the flag.
        /// </summary>
        const string FIX_INDEX = "fixIndex";
        const string REINDEX = "reindex";
        const string CLEAR_UPLOAD_QUEUE = "clearUploadQueue";
        const string RECORD_CALLS = "recordCalls";
        const string NO_PLUGINS = "noPlugins";        
        
        public static bool FixIndex
        {
            get
            {
                var args = Environment.GetCommandLineArgs();
                return args.Contains(FIX_INDEX);
            }
        }

        public static bool Reindex
        {
            get
            {
                var args = Environment.GetCommandLineArgs();
                return args.Contains(REINDEX);
            }
        }

        public static bool ClearUploadQueue
        {
            get
            {
                var args = Environment.GetCommandLineArgs();
                return args.Contains(CLEAR_UPLOAD_QUEUE);
            }
        }

        public static bool NoPlugins
        {
            get
            {
                var args = Environment.GetCommandLineArgs();
                return args.Contains(NO_PLUGINS);
            }
        }

        public static bool RecordCalls
        {
            get
            {
                var args = Environment.GetCommandLineArgs();
                return args.Contains(RECORD_CALLS);
            }
        }
    }
}
