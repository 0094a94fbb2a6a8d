using System;

namespace Welletec.Pilot.PDF2XPS
{
    /// <summary>
    /// A failure the plug-in expects and explains to the user (title and message), as opposed to
    /// an unexpected error; the original exception is kept as the inner one.
    /// </summary>
    public class ExpectedExtensionException : Exception
    {
        public ExpectedExtensionException(string title, string message, Exception innerException)
            : base(message, innerException)
        {
            Title = title;
        }

        public string Title { get; }
    }
}
