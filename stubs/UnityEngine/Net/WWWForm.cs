// Stand-in for Unity's UnityEngine.WWWForm and WWW.EscapeURL: builds real url-encoded or multipart form bodies.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<(string name, string value, byte[] contents, string fileName, string mimeType)> parts = new List<(string, string, byte[], string, string)>();
        private readonly string boundary = "----StandInBoundary" + System.Guid.NewGuid().ToString("N");

        public void AddField(string fieldName, string value)
        {
            parts.Add((fieldName, value, null, null, null));
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            parts.Add((fieldName, null, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        public Dictionary<string, string> headers
        {
            get
            {
                string type = multipart ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded";
                return new Dictionary<string, string> { { "Content-Type", type } };
            }
        }

        public byte[] data
        {
            get
            {
                if (!multipart)
                {
                    return Encoding.UTF8.GetBytes(string.Join("&", parts.Select(p => WWW.EscapeURL(p.name) + "=" + WWW.EscapeURL(p.value))));
                }
                var body = new MemoryStream();
                foreach (var part in parts)
                {
                    Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + part.name + "\"");
                    if (part.contents == null)
                    {
                        Write(body, "\r\nContent-Type: text/plain; charset=utf-8\r\n\r\n" + part.value + "\r\n");
                        continue;
                    }
                    Write(body, "; filename=\"" + part.fileName + "\"\r\nContent-Type: " + part.mimeType + "\r\n\r\n");
                    body.Write(part.contents, 0, part.contents.Length);
                    Write(body, "\r\n");
                }
                Write(body, "--" + boundary + "--\r\n");
                return body.ToArray();
            }
        }

        private bool multipart { get { return parts.Any(p => p.contents != null); } }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }

    /// <summary>Stand-in for Unity's WWW: only its URL escaping is used.</summary>
    public class WWW
    {
        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }
    }
}
