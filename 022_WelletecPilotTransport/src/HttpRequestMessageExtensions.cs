/*
 * Builds a new request with the same method, URI, version, headers, properties and body, so a
 * request that has already been sent can be sent again.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace Welletec.Pilot.Transport
{
    public static class HttpRequestMessageExtensions
    {
        public static async Task<HttpRequestMessage> CloneAsync(this HttpRequestMessage request)
        {
            var clone = new HttpRequestMessage(request.Method, request.RequestUri) { Version = request.Version };

            foreach (var header in request.Headers)
                clone.Headers.TryAddWithoutValidation(header.Key, header.Value);

            foreach (var property in request.Properties)
                clone.Properties[property.Key] = property.Value;

            if (request.Content != null)
            {
                // The body is read fully into memory and wrapped in a ByteArrayContent. Content
                // headers such as Content-Type are copied over without validation so their values
                // pass unchanged.
                var body = await request.Content.ReadAsByteArrayAsync();
                clone.Content = new ByteArrayContent(body);
                foreach (var header in request.Content.Headers)
                    clone.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            return clone;
        }
    }
}
