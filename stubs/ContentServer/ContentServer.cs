// Stand-in for the IIS web server with directory browsing that the ContentURI setting may name (the package store as a web folder).
// It serves one folder on http://127.0.0.1:PORT/: a folder's page lists its sub-folders and files in the IIS listing form
// that List_UNC_Packages and List_UNC_ConnGroups parse, and a file is served as its bytes.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace ContentServer
{
    public class ContentServer
    {
        private string _Folder;
        private HttpListener _Listener = new HttpListener();
        private Thread _Thread;

        // the address of the folder, as the ContentURI setting names it
        public string Url { get; private set; }

        public ContentServer(string folder, int port)
        {
            _Folder = Path.GetFullPath(folder);
            Url = "http://127.0.0.1:" + port.ToString();
            _Listener.Prefixes.Add(Url + "/");
        }

        public void Start()
        {
            _Listener.Start();
            _Thread = new Thread(Serve);
            _Thread.IsBackground = true;
            _Thread.Start();
        }

        public void Stop()
        {
            _Listener.Close();
        }

        private void Serve()
        {
            while (_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _Listener.GetContext();
                }
                catch
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("ContentServer: " + e.Message);
                }
                context.Response.Close();
            }
        }

        private void Answer(HttpListenerContext context)
        {
            // the Lists build their addresses as folder + "/" + name, so empty segments are left out
            string[] segments = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).Split('/', StringSplitOptions.RemoveEmptyEntries);
            string local = Path.Combine(new[] { _Folder }.Concat(segments).ToArray());
            byte[] body;

            if (Directory.Exists(local))
            {
                string here = "/" + string.Join("/", segments.Select(Uri.EscapeDataString)) + (segments.Length > 0 ? "/" : "");
                StringBuilder page = new StringBuilder();
                page.Append("<html><head><title>127.0.0.1 - " + here + "</title></head><body><H1>127.0.0.1 - " + here + "</H1><hr>\r\n<pre>");
                // Unlike IIS directory browsing, which puts a "[To Parent Directory]" link above
                // the entries on a sub-folder's page, this stub writes no such link.
                foreach (DirectoryInfo di in new DirectoryInfo(local).EnumerateDirectories().OrderBy(d => d.Name))
                {
                    page.Append(di.LastWriteTime.ToString("dddd, MMMM dd, yyyy h:mm tt") + "        &lt;dir&gt; <A HREF=\"" + here + Uri.EscapeDataString(di.Name) + "/\">" + WebUtility.HtmlEncode(di.Name) + "</A><br>\r\n");
                }
                foreach (FileInfo fi in new DirectoryInfo(local).EnumerateFiles().OrderBy(f => f.Name))
                {
                    page.Append(fi.LastWriteTime.ToString("dddd, MMMM dd, yyyy h:mm tt") + " " + fi.Length.ToString().PadLeft(12) + " <A HREF=\"" + here + Uri.EscapeDataString(fi.Name) + "\">" + WebUtility.HtmlEncode(fi.Name) + "</A><br>\r\n");
                }
                page.Append("</pre><hr></body></html>\r\n");
                body = Encoding.UTF8.GetBytes(page.ToString());
                context.Response.ContentType = "text/html; charset=utf-8";
            }
            else if (File.Exists(local))
            {
                body = File.ReadAllBytes(local);
                // This stub sends every file as application/octet-stream, whereas IIS takes the
                // content type from the MIME mapping for the file's extension and answers 404 for
                // an extension that has no mapping.
                context.Response.ContentType = "application/octet-stream";
            }
            else
            {
                context.Response.StatusCode = 404;
                body = Encoding.UTF8.GetBytes("404 - File or directory not found.");
            }
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        // dotnet run --project stubs/ContentServer -- FOLDER PORT
        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: ContentServer FOLDER PORT");
                Environment.Exit(2);
            }
            ContentServer server = new ContentServer(args[0], Convert.ToInt32(args[1]));
            server.Start();
            Console.WriteLine("Serving " + Path.GetFullPath(args[0]) + " on " + server.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
