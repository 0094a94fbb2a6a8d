using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Welletec.Pilot.Server.UpdateScripts.OldTypes
{
    /// <summary>
    /// Сериализатор workflow.
    /// </summary>
    public static class WorkflowSerializer
    {
        /// <summary>
        /// Создает объект типа <see cref="Workflow"/> из строки.
        /// </summary>
        /// <param name="str">Строка, которая содержит сериализованный объект workflow.</param>
        /// <returns>Объект типа <see cref="Workflow"/>.</returns>
        public static Workflow Deserialize(string str)
        {
            // A new XmlSerializer is built on each call; no instance is kept between calls.
            var serializer = GetSerializer();

            // The text is read as UTF-8, the same encoding Serialize uses. A null string throws
            // before anything is parsed.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(str)))
            {
                return (Workflow)serializer.Deserialize(stream);
            }
        }

        /// <summary>
        /// Сериализует объект типа <see cref="Workflow"/>с строку.
        /// </summary>
        /// <param name="wf">Объект типа <see cref="Workflow"/></param>
        /// <returns>Строка, содержащая объекта <paramref name="wf"/> в сериализованном виде. </returns>
        public static string Serialize(Workflow wf)
        {
            var serializer = GetSerializer();

            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, wf);
                // The bytes are decoded as UTF-8 so the result can be passed straight back to
                // Deserialize.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private static XmlSerializer GetSerializer()
        {
            var serializer = new XmlSerializer(typeof(Workflow));

            return serializer;
        }
    }
}
