using System.IO;

namespace Welletec.Pilot.Transport
{
    public static class Extensions
    {
        /// <summary>
        /// Закрывает поток и возвращает массив байтов из его содержимого
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static byte[] ToByteArray(this Stream stream)
        {
            using (stream)
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
