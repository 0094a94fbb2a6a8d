/*
 * Keeps the single ReportContextImpl shared by report code. It is created lazily on the first
 * request, then disposed and dropped whenever the client context raises Initialized, so the next
 * request builds a fresh one.
 */
using System;
namespace Welletec.Pilot.Pilot.Reports
{
    internal static class ReportContextImplHolder
    {
        private static ReportContextImpl Instance;

        static ReportContextImplHolder()
        {
            // The handler is attached once, when the class is first used.
            Client.ContextWrapper.Instance.Initialized += OnContextInitialized;
        }

        public static ReportContextImpl GetInstance()
        {
            return Instance ?? (Instance = new ReportContextImpl(Client.ContextWrapper.Instance));
        }

        private static void OnContextInitialized(object sender, EventArgs e)
        {
            if (Instance != null)
            {
                Instance.Dispose();
            }

            Instance = null;
        }
    }
}
