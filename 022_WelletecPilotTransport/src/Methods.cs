/*
 * Derives five endpoint addresses from one base address by appending fixed suffixes such as
 * /connect and /call. The base is used exactly as given.
 */
namespace Welletec.Pilot.Transport
{
    internal class Methods
    {
        public Methods(string url)
        {
            Connect = url + "/connect";
            Disconnect = url + "/disconnect";
            Get = url + "/get";
            Call = url + "/call";
            Callback = url + "/callback";
        }

        public string Connect { get; }

        public string Disconnect { get; }
        public string Get { get; }
        public string Call { get; }
        public string Callback { get; }
    }
}
