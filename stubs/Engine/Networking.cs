// Engine stand-in: UnityWebRequest.Post sends a real HTTP request (multipart form) with HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine {

public class WWWForm {
    internal readonly MultipartFormDataContent content = new MultipartFormDataContent();

    public void AddField(string fieldName, string value) => content.Add(new StringContent(value ?? ""), fieldName);

    public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) {
        var part = new ByteArrayContent(contents);
        part.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(mimeType);
        content.Add(part, fieldName, fileName);
    }
}

public class AsyncOperation {
    internal Task task;
    public bool isDone => task.IsCompleted;
}

}

namespace UnityEngine.Networking {

public class DownloadHandler {
    public string text { get; internal set; } = "";
}

public class UnityWebRequestAsyncOperation : AsyncOperation { }

public class UnityWebRequest : IDisposable {
    public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
    static readonly HttpClient http = new HttpClient();
    WWWForm form;
    public string url { get; set; }
    public string method { get; set; } = "GET";
    public Result result { get; private set; }
    public string error { get; private set; }
    public DownloadHandler downloadHandler { get; } = new DownloadHandler();

    public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest { url = uri, method = "POST", form = formData };

    public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation { task = Send() };

    async Task Send() {
        try {
            var request = new HttpRequestMessage(new HttpMethod(method), url) { Content = form?.content };
            // ConfigureAwait(false) lets result, error and text be set on a thread-pool thread,
            // whereas Unity completes its requests on the main thread.
            HttpResponseMessage response = await http.SendAsync(request).ConfigureAwait(false);
            downloadHandler.text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
            // The version is always written as HTTP/1.1, whatever version the response used.
            if (!response.IsSuccessStatusCode) error = $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}";
        } catch (Exception e) {
            result = Result.ConnectionError;
            error = e.Message;
        }
    }

    public void Dispose() => form?.content.Dispose();
}

}
