/*
 * Sets the kernel request queue length of an HttpListener by calling HttpSetRequestQueueProperty
 * in httpapi.dll on the listener's request queue handle. That handle is not public, so it is
 * fetched by reflection along one of two paths chosen from
 * RuntimeInformation.FrameworkDescription. Either path returns false when a member or the handle
 * is missing, and otherwise reports whether the native call returned 0. It depends on the Windows
 * HTTP Server API, and the handle must already exist when it is called.
 */
using System;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.Transport
{
    public static class HttpApi
    {
        /// <summary>
        /// Any description not starting with ".NET Framework", such as one starting with ".NET
        /// Core", takes the second path.
        /// </summary>
        public static bool SetRequestQueueLength(HttpListener listener, long len)
        {
            return RuntimeInformation.FrameworkDescription.StartsWith(".NET Framework")
                ? NetFramework47.SetRequestQueueLength(listener, len)
                : NetStandard2.SetRequestQueueLength(listener, len);
        }

        /// <summary>
        /// Mirrors the native HTTP_SERVER_PROPERTY enumeration, where declaration order gives each
        /// member its value; only HttpServerQueueLengthProperty is passed, so the members before it
        /// must keep their order.
        /// </summary>
        private enum HTTP_SERVER_PROPERTY
        {
            HttpServerAuthenticationProperty,
            HttpServerLoggingProperty,
            HttpServerQosProperty,
            HttpServerTimeoutsProperty,
            HttpServerQueueLengthProperty,
            HttpServerStateProperty,
            HttpServer503VerbosityProperty,
            HttpServerBindingProperty,
            HttpServerExtendedAuthenticationProperty,
            HttpServerListenEndpointProperty,
            HttpServerChannelBindProperty,
            HttpServerProtectionLevelProperty,
        }

        /// <summary>
        /// On .NET Framework the handle comes from HttpListener's non-public RequestQueueHandle
        /// property, typed as CriticalHandle.
        /// </summary>
        private class NetFramework47
        {
            [DllImport("httpapi.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
            private static extern uint HttpSetRequestQueueProperty(
                CriticalHandle requestQueueHandle,
                HTTP_SERVER_PROPERTY serverProperty,
                IntPtr pPropertyInfo,
                uint propertyInfoLength,
                uint reserved,
                IntPtr pReserved);

            public static unsafe bool SetRequestQueueLength(HttpListener listener, long len)
            {
                var fieldInfo = typeof(HttpListener).GetProperty("RequestQueueHandle", BindingFlags.NonPublic | BindingFlags.Instance);
                if (fieldInfo == null)
                    return false;

                if (!(fieldInfo.GetValue(listener) is CriticalHandle requestQueueHandle))
                    return false;

                // The property value is passed as a pointer to the len parameter itself, with
                // Marshal.SizeOf of a long (8 bytes) as its length; a return of 0 means success.
                var result = HttpSetRequestQueueProperty(requestQueueHandle,
                    HTTP_SERVER_PROPERTY.HttpServerQueueLengthProperty,
                    new IntPtr(&len),
                    (uint) Marshal.SizeOf(len), 0u,
                    IntPtr.Zero);

                return result == 0u;
            }
        }

        /// <summary>
        /// On other runtimes the handle is a public RequestQueueHandle field of type SafeHandle on
        /// the listener's private _currentSession object. A null session makes the method return
        /// false.
        /// </summary>
        private class NetStandard2
        {
            [DllImport("httpapi.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
            private static extern uint HttpSetRequestQueueProperty(
                SafeHandle requestQueueHandle,
                HTTP_SERVER_PROPERTY serverProperty,
                IntPtr pPropertyInfo,
                uint propertyInfoLength,
                uint reserved,
                IntPtr pReserved);

            public static unsafe bool SetRequestQueueLength(HttpListener listener, long len)
            {
                var currentSessionFieldInfo = listener.GetType().GetField("_currentSession", BindingFlags.NonPublic | BindingFlags.Instance);
                if (currentSessionFieldInfo == null)
                    return false;

                var currentSessionValue = currentSessionFieldInfo.GetValue(listener);
                if (currentSessionValue == null)
                    return false;

                var currentSessionType = currentSessionValue.GetType();
                var requestQueueHandleFieldInfo = currentSessionType.GetField("RequestQueueHandle");
                if (requestQueueHandleFieldInfo == null)
                    return false;

                if (!(requestQueueHandleFieldInfo.GetValue(currentSessionValue) is SafeHandle requestQueueHandle))
                    return false;

                // Same native call, declared with SafeHandle, which the marshaller holds a
                // reference on for the duration of the call.
                var result = HttpSetRequestQueueProperty(requestQueueHandle,
                    HTTP_SERVER_PROPERTY.HttpServerQueueLengthProperty,
                    new IntPtr(&len),
                    (uint)Marshal.SizeOf(len), 0u,
                    IntPtr.Zero);

                return result == 0u;
            }
        }
    }
}
