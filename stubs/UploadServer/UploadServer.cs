// Stand-in for the recording service (not to be had): a small working server for the six calls that
// src/FileUploader.cs makes, on HttpListener. Accounts, quotas and the storage folder come from the
// command line:
//   mono UploadServer.exe [port=8080] storage=FOLDER account=USER:PASSWORD:QUOTA_SECONDS [account=...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace UploadServer
{
    class Upload
    {
        public string User;
        public string Filename;
        public int Filesize;
        public int Length;
        public int ChankCount;
        public bool Finished;
        public Dictionary<int, byte[]> Chanks = new Dictionary<int, byte[]>();
    }

    static class Program
    {
        static readonly Dictionary<string, string> passwords = new Dictionary<string, string>();
        static readonly Dictionary<string, int> quotas = new Dictionary<string, int>();
        static readonly Dictionary<int, Upload> uploads = new Dictionary<int, Upload>();
        static string storage = ".";
        static int nextId = 1;

        static void Main(string[] args)
        {
            int port = 8080;
            foreach (var arg in args)
            {
                var pair = arg.Split(new[] { '=' }, 2);
                switch (pair[0])
                {
                    case "port": port = int.Parse(pair[1]); break;
                    case "storage": storage = pair[1]; break;
                    case "account":
                        var account = pair[1].Split(':');
                        passwords[account[0]] = account[1];
                        quotas[account[0]] = int.Parse(account[2]);
                        break;
                }
            }
            Directory.CreateDirectory(storage);

            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
            listener.Start();
            Console.WriteLine("listening on port {0}", port);
            while (true)
            {
                var context = listener.GetContext();
                // A client that stops halfway through a request holds up only its own thread.
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        static void Handle(HttpListenerContext context)
        {
            string call = context.Request.Url.AbsolutePath.Trim('/');
            string reply = "{\"result\":false}";
            try
            {
                var form = ReadForm(context.Request);
                lock (uploads)
                {
                    reply = Serve(call, form);
                }
                Console.WriteLine("{0} -> {1}", call, reply);
                var body = Encoding.UTF8.GetBytes(reply);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception ex)
            {
                // A malformed request, or a client that went away.
                Console.WriteLine("{0} -> {1} ({2})", call, reply, ex.Message);
                context.Response.Abort();
            }
        }

        static string Serve(string call, Dictionary<string, object> form)
        {
            string user = Text(form, "username");
            string password;
            if (user == null || !passwords.TryGetValue(user, out password) || password != Text(form, "password"))
            {
                return Result(false);
            }
            Upload upload;
            switch (call)
            {
                case "login":
                    return Result(true);
                case "getQuota":
                    int used = uploads.Values.Where(u => u.User == user && u.Finished).Sum(u => u.Length);
                    return string.Format("{{\"result\":true,\"quota\":\"{0}\",\"used\":\"{1}\"}}", quotas[user], used);
                case "requestUpload":
                    upload = new Upload
                    {
                        User = user,
                        Filename = Path.GetFileName(Text(form, "data[UploadedFile][filename]")),
                        Filesize = int.Parse(Text(form, "data[UploadedFile][filesize]")),
                        Length = int.Parse(Text(form, "data[UploadedFile][length]")),
                        ChankCount = int.Parse(Text(form, "data[UploadedFile][chank_count]")),
                    };
                    uploads[nextId] = upload;
                    return string.Format("{{\"result\":true,\"id\":\"{0}\"}}", nextId++);
                case "uploadChank":
                    upload = Find(user, Text(form, "data[Chank][uploaded_file_id]"));
                    var bytes = form.ContainsKey("file") ? (byte[])form["file"] : null;
                    if (upload == null || bytes == null || bytes.Length != int.Parse(Text(form, "data[Chank][filesize]")))
                    {
                        return Result(false);
                    }
                    upload.Chanks[int.Parse(Text(form, "data[Chank][chank_no]"))] = bytes;
                    return Result(true);
                case "finishUpload":
                    upload = Find(user, Text(form, "uploaded_file_id"));
                    if (upload == null || Enumerable.Range(1, upload.ChankCount).Any(n => !upload.Chanks.ContainsKey(n)))
                    {
                        return Result(false);
                    }
                    var file = Enumerable.Range(1, upload.ChankCount).SelectMany(n => upload.Chanks[n]).ToArray();
                    if (file.Length != upload.Filesize)
                    {
                        return Result(false);
                    }
                    File.WriteAllBytes(Path.Combine(storage, upload.Filename), file);
                    upload.Finished = true;
                    upload.Chanks.Clear();
                    return Result(true);
                case "cancelUpload":
                    upload = Find(user, Text(form, "uploaded_file_id"));
                    return Result(upload != null && uploads.Remove(int.Parse(Text(form, "uploaded_file_id"))));
                default:
                    return Result(false);
            }
        }

        static Upload Find(string user, string id)
        {
            Upload upload;
            int key;
            return int.TryParse(id, out key) && uploads.TryGetValue(key, out upload) && upload.User == user ? upload : null;
        }

        static string Result(bool result)
        {
            return result ? "{\"result\":true}" : "{\"result\":false}";
        }

        static string Text(Dictionary<string, object> form, string name)
        {
            object value;
            return form.TryGetValue(name, out value) ? value as string : null;
        }

        /// <summary>
        /// The form fields of a form-encoded or multipart body; a part with a file name is kept as bytes.
        /// </summary>
        static Dictionary<string, object> ReadForm(HttpListenerRequest request)
        {
            var form = new Dictionary<string, object>();
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }
            string type = request.ContentType ?? "";
            if (!type.StartsWith("multipart/form-data"))
            {
                foreach (var field in Encoding.UTF8.GetString(body).Split('&').Where(f => f.Length > 0))
                {
                    var pair = field.Split(new[] { '=' }, 2);
                    form[Decode(pair[0])] = pair.Length > 1 ? Decode(pair[1]) : "";
                }
                return form;
            }

            var delimiter = Encoding.ASCII.GetBytes("--" + type.Substring(type.IndexOf("boundary=") + 9));
            int start = IndexOf(body, delimiter, 0);
            while (start >= 0)
            {
                start += delimiter.Length + 2;
                int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                if (headerEnd < 0) { break; }
                string headers = Encoding.UTF8.GetString(body, start, headerEnd - start);
                int next = IndexOf(body, delimiter, headerEnd);
                // A part ends only at a delimiter: one with none after it is incomplete and lost.
                if (next < 0) { break; }
                int end = next - 2;
                var content = body.Skip(headerEnd + 4).Take(Math.Max(0, end - headerEnd - 4)).ToArray();
                string name = Between(headers, "name=\"");
                form[name] = headers.Contains("filename=\"") ? (object)content : Encoding.UTF8.GetString(content);
                start = next;
            }
            return form;
        }

        static string Decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }

        static string Between(string text, string before)
        {
            int start = text.IndexOf(before) + before.Length;
            return text.Substring(start, text.IndexOf('"', start) - start);
        }

        static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) { j++; }
                if (j == pattern.Length) { return i; }
            }
            return -1;
        }
    }
}
