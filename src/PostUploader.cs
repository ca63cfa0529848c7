/*
 * Builds and sends a multipart/form-data POST by hand. Each parameter becomes a text part, an
 * optional file is streamed as a binary part named "file", and the server's reply is returned as a
 * UTF-8 string. The body length is computed up front so ContentLength can be set before the
 * request stream opens. The body is then written in the same order: the text block, the file
 * bytes, then the closing boundary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;

namespace CloudRecorderClient
{
    static class PostUploader
    {
        /// <summary>
        /// With filePath null, only the parameters are sent; Path.GetFileName then returns null,
        /// and fileName is not used.
        /// </summary>
        public static string Upload(string uploadUri, Dictionary<string, string> parameters, string filePath = null)
        {
            var fileName = Path.GetFileName(filePath);

            Encoding encoding = Encoding.UTF8;
            // The boundary is the tick count as a decimal string. It must not appear in any
            // parameter value or in the file, or the server would split the body there.
            string boundary = Environment.TickCount.ToString();

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uploadUri);
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundary;

            StringBuilder sb = new StringBuilder();
            foreach (string key in parameters.Keys)
            {
                sb.Append("--" + boundary + "\r\n");
                sb.Append(string.Format("Content-Disposition: form-data; name=\"{0}\"", key) + "\r\n\r\n");
                // Values are written as given, without escaping, each followed by CRLF before the
                // next boundary.
                sb.Append(parameters[key] + "\r\n");
            }
            if (filePath != null)
            {
                sb.Append("--" + boundary + "\r\n" +
                    "Content-Disposition: form-data; name=\"file\"; filename=\"" + fileName + "\"\r\n" +
                    "Content-Type: application/octet-stream\r\n" +
                    "Content-Transfer-Encoding: binary\r\n\r\n");
            }
            else
            {
                // Without a file the text block ends with the closing boundary.
                sb.Append("--" + boundary + "--\r\n");
            }
            byte[] before = encoding.GetBytes(sb.ToString());

            // Used only with a file: it ends the file bytes with CRLF and the closing boundary.
            string after = "\r\n--" + boundary + "--\r\n";
            byte[] bafter = encoding.GetBytes(after);

            // ContentLength must match the bytes written exactly: the text block, plus the file
            // and its closing boundary when a file is sent.
            int length = before.Length;

            FileStream fs = null;
            if (filePath != null)
            {
                fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                // The file length is cast to int, so the computed length holds only for files
                // under 2 GB.
                length += (int)fs.Length + bafter.Length;
            }

            request.ContentLength = length;

            using (fs)
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(before, 0, before.Length);

                if (filePath != null)
                {
                    byte[] buffer = new byte[4096];
                    int bytesRead = 0;
                    // Copies 4096 bytes at a time, so the whole file is never held in memory.
                    while ((bytesRead = fs.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        stream.Write(buffer, 0, bytesRead);
                    }

                    stream.Write(bafter, 0, bafter.Length);
                }
            }

            // GetResponse throws WebException on an HTTP error status, and nothing here catches
            // it.
            HttpWebResponse httpWebResponse = (HttpWebResponse)request.GetResponse();
            Stream responseStream = httpWebResponse.GetResponseStream();
            string resfromserver;
            using (StreamReader streamReader = new StreamReader(responseStream, encoding))
            {
                resfromserver = streamReader.ReadToEnd();
            }

            return resfromserver;
        }
    }
}
