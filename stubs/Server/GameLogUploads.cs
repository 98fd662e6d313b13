// Game-server stand-in: the HTTP endpoint POST /upload/gamelogs (a game log sent with an error report), which keeps what it receives.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

public static class GameLogUploads {
    // One upload: its form fields (player_id, tplog, comment, battle_id, filename) and the log's text.
    public class Upload {
        public Dictionary<string, string> fields = new Dictionary<string, string>();
        public string log;
    }

    public static List<Upload> received = new List<Upload>();
    static HttpListener listener;
    static string url;

    // Listens on 127.0.0.1 on a free port; returns the base URL (the client's api_url setting).
    public static string Start() {
        lock (received) {
            if (listener != null) return url;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            url = "http://127.0.0.1:" + port;
            listener = new HttpListener();
            listener.Prefixes.Add(url + "/");
            listener.Start();
            Task.Run(Serve);
            return url;
        }
    }

    static async Task Serve() {
        while (true) {
            HttpListenerContext context = await listener.GetContextAsync();
            HttpListenerRequest request = context.Request;
            int status = 404;
            if (request.HttpMethod == "POST" && request.Url.AbsolutePath == "/upload/gamelogs") {
                var body = new MemoryStream();
                request.InputStream.CopyTo(body);
                Upload upload = Parse(request.ContentType, body.ToArray());
                status = upload == null ? 400 : 200;
                if (upload != null) {
                    lock (received) received.Add(upload);
                }
            }
            context.Response.StatusCode = status;
            byte[] reply = Encoding.UTF8.GetBytes(status == 200 ? "{\"status\":true}" : "{\"status\":false}");
            context.Response.OutputStream.Write(reply, 0, reply.Length);
            context.Response.Close();
        }
    }

    // multipart/form-data: each part is a field, the part named "gamelog" is the log file.
    static Upload Parse(string contentType, byte[] body) {
        Match boundary = Regex.Match(contentType ?? "", "boundary=\"?([^\";]+)\"?");
        if (!boundary.Success) return null;
        // Latin-1 keeps one char per byte, so the parts can be cut as text and decoded as UTF-8.
        string text = Encoding.Latin1.GetString(body);
        var upload = new Upload();
        foreach (string part in text.Split("--" + boundary.Groups[1].Value)) {
            int split = part.IndexOf("\r\n\r\n");
            if (split < 0) continue;
            Match name = Regex.Match(part.Substring(0, split), "\\bname=\"?([^\";\r\n]+)\"?");
            if (!name.Success) continue;
            string value = part.Substring(split + 4);
            if (value.EndsWith("\r\n")) value = value.Substring(0, value.Length - 2);
            value = Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(value));
            if (name.Groups[1].Value == "gamelog") upload.log = value;
            else upload.fields[name.Groups[1].Value] = value;
        }
        return upload.log == null ? null : upload;
    }
}
