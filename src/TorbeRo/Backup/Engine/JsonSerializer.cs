/*
 * Serializes a value of type T to a UTF-8 JSON string with DataContractJsonSerializer, indented on
 * request.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace TorbeRo.Backup.Engine
{
    /// <summary>JSON text of an object of type <typeparamref name="T"/> (public read/write properties).</summary>
    public static class JsonSerializer<T>
    {
        public static string GetString(T value, bool indent)
        {
            var serializer = new DataContractJsonSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                // Passing false for ownsStream keeps the MemoryStream open after the writer is
                // disposed.
                using (var writer = JsonReaderWriterFactory.CreateJsonWriter(stream, Encoding.UTF8, false, indent))
                {
                    serializer.WriteObject(writer, value);
                }
                // The stream is read only after the writer's using block ends, so all of the
                // writer's buffered output has reached it.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
