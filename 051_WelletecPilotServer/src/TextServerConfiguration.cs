/*
 * Exposes the Url of a wrapped TextSearchServer as a read-write setting; reads and writes go
 * straight through to that object.
 */
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    internal class TextServerConfiguration : ITextServerConfiguration
    {
        private readonly TextSearchServer _paramaters;

        public TextServerConfiguration(TextSearchServer paramaters)
        {
            if (paramaters == null)
            {
                // Rejecting null here means the Url accessors never need to check for it.
                throw new System.ArgumentNullException(nameof(paramaters));
            }
            _paramaters = paramaters;
        }

        public string Url
        {
            get
            {
                return _paramaters.Url;
            }
            set
            {
                _paramaters.Url = value;
            }
        }
    }
}
