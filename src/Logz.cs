/*
 * Mirrors every Unity log message into text files in a "gamelogs" folder, writes websocket
 * payloads as JSON files, and uploads a log file together with collected form fields. One instance
 * registers itself in Start, and the static Try methods forward to it. Messages go to the battle
 * file while a battle is set and to the session file otherwise. UnsetBattle clears both names and
 * increments the session part, so the next message starts a new session file. Upload runs a
 * coroutine and polls a flag until the coroutine finishes.
 */
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

public class Logz : MonoBehaviour {
    void Start() {
        // Static Try calls made before Start do nothing, because they find no instance yet.
        _this = this;
        // sessionDate is static, so the first instance to start fixes the timestamp used by all
        // later session files.
        if (sessionDate == "") {
            sessionDate = GetDateToFile();
        }
    }

    void OnEnable() {
        // OnEnable runs before Start, so messages logged before Start are already captured.
        Application.logMessageReceived += Log;
    }

    void OnDisable() {
        Application.logMessageReceived -= Log;
    }

    //---
    private string fileFolder = "";
    private string fileSession = "";
    private string fileBattle = "";
    private Hashtable data = new Hashtable();

    //---
    static Logz _this;
    public static Logz Get() {
        return _this;
    }

    //---
    public static void TrySetBattle(string battle_id) {
        if (_this==null) return;
        _this.SetBattle(battle_id);
    }

    void SetBattle(string battle_id) {
        // Drops the previous battle's upload fields; only battle_id is set again.
        data.Clear();
        SetData("battle_id", battle_id);
        // The battle file name follows the pattern yyyyMMdd-HHmmss-battle-<id>.txt.
        fileBattle = MakeName("battle-" + battle_id);
    }
    
    public static void TryUnsetBattle() {
        if (_this == null) return;
        _this.UnsetBattle();
    }

    int sessionPart;
    void UnsetBattle() {
        data.Clear();
        fileBattle = "";
        // Clearing fileSession makes the next Log rebuild the folder path and the session name
        // with the incremented part.
        fileSession = "";
        sessionPart++;
    }

    public string GetLastBattleFileName() {
        var directory = new DirectoryInfo(fileFolder);
        // Names begin with a yyyyMMdd-HHmmss stamp, so sorting them in descending order puts the
        // most recent battle first. Session files never match.
        var battleFiles = (from f in directory.GetFiles()
                           where f.Name.Contains("-battle-")
                           orderby f.Name descending
                           select f).ToList();
        return battleFiles.Count == 0 ? "" : battleFiles[0].Name;
    }
    //---
    private static string sessionDate = "";

    private string GetDateToFile(bool withms = false) {
        var now = System.DateTime.Now;
        return now.ToString("yyyyMMdd-HHmmss" + (withms ? ".fff" : ""));
    }

    private string MakeName(string value, string dstime = "") {
        // With no timestamp given, the name uses the current time.
        if (dstime == "") dstime = GetDateToFile();
        return $"{dstime}-{value}.txt";
    }

    private string CurrentName() {
        string curName = fileBattle;
        // The battle file takes precedence over the session file.
        if (curName == "") curName = fileSession;
        return curName;
    }

    private string GetFile(string filename = "") {
        if (filename == "") filename = CurrentName();
        return $"{fileFolder}/{filename}";
    }

    private string GetFolder(string folder, bool trycreate = false) {
        // The path is relative to the process working directory.
        var curDirectory = Directory.GetCurrentDirectory();
        string name = $"{curDirectory}/{folder}";
        if (trycreate) Directory.CreateDirectory(name);
        return name;
    }

    //LOGS
    private bool reportingLogFailure;
    public void Log(string logString, string stackTrace, LogType type) {
        if (fileSession == "") {
            fileFolder = GetFolder("gamelogs", true);
            // If Log runs before Start has set sessionDate, the empty value makes MakeName use the
            // current time instead.
            fileSession = MakeName($"session-{sessionPart}", sessionDate);
        }

        try {
            // Errors and exceptions are framed by bars and include their stack trace. Other log
            // types write only the message.
            if (type == LogType.Error || type == LogType.Exception) {
                AddBar('=');
                AddText(logString);
                AddBar('-');
                AddText(stackTrace);
                AddBar('=');
            } else {
                AddText(logString);
            }
        } catch {
            // Debug.Log re-enters this handler through logMessageReceived. The flag stops a second
            // failure inside that nested call from reporting again and recursing.
            if (!reportingLogFailure) {
                reportingLogFailure = true;
                try {
                    Debug.Log("FAILED TO LOG STUFF");
                } finally {
                    reportingLogFailure = false;
                }
            }
        }
    }

    void AddText(string text) {
        var now = System.DateTime.Now;
        var fnow = now.ToString("HH:mm:ss.fff");
        // AppendAllText creates the file if it does not exist yet, so every line is written with
        // its own timestamp.
        File.AppendAllText(GetFile(), $"[{fnow}] {text}\n");
    }

    void AddBar(char value) {
        // Writes a bar made of 20 copies of the character.
        AddText(new string(value, 20));
    }

    public static void TryLogWs(string channel, string evtype, JToken result) {
        if (_this == null) return;
        _this.LogWs(channel, evtype, result);
    }

    //WSLOGS
    void LogWs(string channel, string evtype, JToken result) {
        // Splitting "yyyyMMdd-HHmmss.fff" gives the day, which becomes a per-day folder, and the
        // time with milliseconds, which leads the file name.
        var dateAndTime = GetDateToFile(true).Split('-');
        var day = dateAndTime[0];
        var time = dateAndTime[1];
        var folder = GetFolder($"wslogs/{day}", true);
        System.IO.File.WriteAllText(folder + "/" + time + "-" + channel + "-" + evtype + ".json", result.ToString());
    }

    //POST
    public void SetData<T>(string key, T value) {
        // Values are stored as objects and turned into strings with ToString at upload time.
        data[key] = value;
    }

    public async Task Upload(string filename = "") {
        Debug.Log("UPLOAD");
        var waiter = new MutableVar<bool>();
        StartCoroutine(UploadCoroutine(waiter, filename));
        // Polls every 50 ms. The coroutine sets the flag to true on every exit path it takes.
        while (!waiter.Get()) {
            Debug.Log("UPLOAD WAIT");
            await Task.Delay(50);
        }
        Debug.Log("UPLOAD DONE");
    }

    public IEnumerator UploadCoroutine(MutableVar<bool> waiter, string filename = "") {
        Debug.Log("UPLOAD COROUTINE");
        // Resets the flag so that a value left over from an earlier upload does not end the wait
        // early.
        waiter.Set(false, true);
        if (filename == "") filename = CurrentName();
        byte[] bytes;
        // C# forbids yield inside a try that has a catch, so only the read is guarded. On failure
        // the coroutine sets the flag and stops.
        try {
            bytes = System.IO.File.ReadAllBytes(GetFile(filename));
        } catch (System.Exception e) {
            Debug.LogError(e);
            waiter.Set(true, true);
            yield break;
        }

        string baseUrl = Client.Get().GetApiURL();

        WWWForm form = new WWWForm();
        // The collected fields are added first, then the file name, then the file content as
        // "gamelog".
        foreach (DictionaryEntry entry in data) {
            form.AddField(entry.Key.ToString(), entry.Value.ToString());
        }
        form.AddField("filename", filename);
        form.AddBinaryData("gamelog", bytes, filename, "text/plain");
        UnityWebRequest request = UnityWebRequest.Post(baseUrl + "/upload/gamelogs", form);
        request.method = "POST";

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success) {
            Debug.Log("Response: " + request.downloadHandler.text);
            Debug.Log("(Request was to: " + request.url + ")");
        } else {
            Debug.LogError(request.error);
            Debug.Log(request.downloadHandler.text);
        }
        // The request is disposed only after the response text has been logged.
        request.Dispose();
        Debug.Log("request disposed!");
        Debug.Log("DONE COROUTINE");
        waiter.Set(true, true);
    }

}
