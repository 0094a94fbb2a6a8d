/*
 * Holds one RSA public key as a string constant, in the XML key format with Base64 Modulus and
 * Exponent elements.
 */
namespace Welletec.Pilot.JsonConverter.PublicNamespace
{
    public static class PublicKey
    {
        /// <summary>
        /// Only the public half is present, so replacing the key means swapping this whole string.
        /// </summary>
        public const string VALUE = "<RSAKeyValue><Modulus>psSs2eFjCZRHulg7q9oAiw/nigoudpspRcDmAPnnSMiXVGiKuUgq30OU8yl9Ip4Ych1N8CutS1VYoYOFIE/5EjVyHSbFUENQF1X3huH717NZBvM3dSvUhFKhKUrp6ppUmSjN9PDKLgVT6r7v+aurAnrTeaeYCYA5GcYWul3u9kIUXp0nLOSKnecZx9aYNkgWXJOiXwjrbQj7WTDSGJUoZiQKXBFfb2TXSE8Py80q9JDhB5MQdzUAxH6baTYEvJRLed0Krv2DH42y2CdsNmncn9EFdcAczriC81k/Rrc96H7anT01IJA5h7ZDJ5f6n30jNjWTj9fxCYbb85yxAQDCOQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
    }
}
