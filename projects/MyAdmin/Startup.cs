using System;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// MyAdmin's start: MyAdmin SERVER LOGIN PASSWORD, e.g. MyAdmin http://127.0.0.1:5545 admin secret
    /// (a server administrator, as the daemon's "-a" adds one).
    /// </summary>
    public static class Startup
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("Usage: MyAdmin SERVER LOGIN PASSWORD");
                return 2;
            }

            var app = new App(args[0], args[1], args[2]);
            return app.Run();
        }
    }
}
