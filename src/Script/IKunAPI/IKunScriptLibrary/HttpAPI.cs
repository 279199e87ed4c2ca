/*
 * Sends plain GET and form-encoded POST requests through HttpWebRequest and returns the response
 * body as a string. Both report a failed response as an empty string. POST writes its body before
 * entering its try block, so an exception while connecting or sending the payload still reaches
 * the caller, where HttpPost catches it.
 */
using System.IO;
using System.Net;
using System.Text;

namespace IKunScriptLibrary
{
    class HttpAPI
    {
        public static string GET(string url)
        {
            try
            {
                // This sets the process-wide protocol list on every call, so it also applies to
                // any other request that goes through ServicePointManager.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls
                | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    using (var stream = httpWebResponse.GetResponseStream())
                    {
                        // StreamReader decodes the body as UTF-8 unless the body begins with a
                        // byte order mark for another encoding.
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            return reader.ReadToEnd();
                        }
                    }

                }
            }
            catch
            {

            }
            return string.Empty;
            
        }

        public static string POST(string url, string postData)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/x-www-form-urlencoded";
            byte[] payload = Encoding.UTF8.GetBytes(postData);
            // ContentLength must be the byte count after UTF-8 encoding, not the character count.
            // For example, two Chinese characters give 6 bytes.
            httpWebRequest.ContentLength = payload.Length;
            using (Stream stream = httpWebRequest.GetRequestStream())
            {
                stream.Write(payload, 0, payload.Length);
            }

            try
            {
                HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (var stream = httpWebResponse.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }

            }
            catch
            {
                return "";
            }

        }
    }
}
