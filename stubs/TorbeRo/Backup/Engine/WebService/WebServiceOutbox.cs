// Stand-in for the management / notification web service transport: requests are written as XML files into a folder.
using System;
using System.IO;
using System.Xml.Serialization;

namespace TorbeRo.Backup.Engine.WebService
{
    /// <summary>
    /// Where the web-service stand-ins deliver what the real service would receive: one XML file
    /// per request in Folder. With no Folder set nothing is delivered and sends report failure.
    /// </summary>
    public static class WebServiceOutbox
    {
        public static string Folder { get; set; }

        public static bool Deliver(string kind, object request)
        {
            if (request == null || string.IsNullOrEmpty(Folder))
            {
                return false;
            }
            try
            {
                Directory.CreateDirectory(Folder);
                string path = Path.Combine(Folder, string.Format("{0:yyyyMMddHHmmssfff}_{1}_{2:N}.xml", DateTime.UtcNow, kind, Guid.NewGuid()));
                using (var stream = File.Create(path))
                {
                    new XmlSerializer(request.GetType()).Serialize(stream, request);
                }
                return true;
            }
            catch (Exception ex)
            {
                if (ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException)
                {
                    return false;
                }
                throw;
            }
        }
    }
}
