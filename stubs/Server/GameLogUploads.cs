// Game-server stand-in: the HTTP endpoint POST /upload/gamelogs on the game server's port (a game log sent with an error report), which keeps what it receives.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using WebSocketSharp;
using WebSocketSharp.Server;

public static class GameLogUploads {
    // One upload: its form fields (player_id, tplog, comment, battle_id, filename) and the log's text.
    public class Upload {
        public Dictionary<string, string> fields = new Dictionary<string, string>();
        public string log;
    }

    public static List<Upload> received = new List<Upload>();

    // A POST to the game server's own port (the client's default api_url).
    public static void Receive(HttpRequestEventArgs e) {
        int status = 404;
        if (e.Request.Url.AbsolutePath == "/upload/gamelogs") {
            var body = new MemoryStream();
            e.Request.InputStream.CopyTo(body);
            Upload upload = Parse(e.Request.ContentType, body.ToArray());
            status = upload == null ? 400 : 200;
            if (upload != null) {
                lock (received) received.Add(upload);
            }
        }
        e.Response.StatusCode = status;
        e.Response.WriteContent(Encoding.UTF8.GetBytes(status == 200 ? "{\"status\":true}" : "{\"status\":false}"));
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
