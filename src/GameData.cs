/*
 * Keeps key-value game data in memory, one Hashtable per DataPrefix, each loaded lazily from and
 * written back to a JSON file named after the lowercased prefix in a gamedata folder under the
 * working directory. Getters and setters all go through LoadData, so the first access to a prefix
 * reads its file and later ones use the cached table. A setter that changes a value writes the
 * file at once only for prefixes listed in alwaysSave, while deletions and defaults stored by
 * getters change only the cache until a later save of that prefix.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Stores local game data, one json file per prefix
/// </summary>
public class GameData : Singleton<GameData> {
    /// <summary>
    /// Filled by LoadData; its keys are the prefixes touched since start, which is what the
    /// parameterless SaveData writes.
    /// </summary>
    static Dictionary<DataPrefix, Hashtable> data = new Dictionary<DataPrefix, Hashtable>();
    /// <summary>
    /// Prefixes that setters persist immediately; adding DataPrefix.ALL would make setters persist
    /// every prefix.
    /// </summary>
    static List<DataPrefix> alwaysSave = new List<DataPrefix> { 
        DataPrefix.TUTORIAL,
        DataPrefix.PANELS_UNLOCKED,
        DataPrefix.GM,
        DataPrefix.CLIENT,
        DataPrefix.CONNECTION,    //  to save auto login
        DataPrefix.SETTINGS,    // save the Settings
        DataPrefix.TESTS,
    };

    #region BOOT

    public override void Awake() {
        base.Awake();
        // this is only done once in the boot process
        Directory.CreateDirectory(GetGameDataFolder());
        DirectoryInfo dir = new DirectoryInfo(GetGameDataFolder());
        FileInfo[] info = dir.GetFiles();

        IEnumerable<string> validFileNames = System.Enum.GetNames(typeof(DataPrefix)).Select(prefix => prefix.ToLower());

        // clear impure files
        info.Where(file => !validFileNames.Contains(Path.GetFileNameWithoutExtension(file.Name).ToLower())).ToList().ForEach(file => {
            file.Delete();
        });
    }

    static string GetGameDataFolder() {
        return Directory.GetCurrentDirectory() + "/gamedata";
    }

    static string GetDataFileName(DataPrefix prefix) {
        return GetGameDataFolder() + "/" + prefix.ToString().ToLower() + ".json";
    }

    static Hashtable LoadData(DataPrefix prefix) {
        if(!data.ContainsKey(prefix)) {
            string json = null;

            try {
                string folderName = GetGameDataFolder();
                string fileName = GetDataFileName(prefix);
                Directory.CreateDirectory(folderName);
                json = File.ReadAllText(fileName);
            }
            catch(System.Exception) {
            }
            
            // A missing or unreadable file leaves json null and an empty file leaves it empty;
            // both start the prefix as an empty table.
            if(json == null || json == "") { json = "{}"; }
            data[prefix] = JObject.Parse(json).ToObject<Hashtable>();
        }
        return data[prefix];
    }

    public static void SaveData() {
        data.Keys.ToList().ForEach(key => SaveData(key));
    }

    #endregion

    public static void SaveData(DataPrefix prefix, bool checkPrefix = false) {

        // if this game allows only certain prefixes to be saven on disk, check if the current one is one of them
        bool shouldSave = true;
        if(checkPrefix) {
            // we should save a prefix if it's on the list OR if the ALL prefix is included
            shouldSave = alwaysSave.Contains(prefix) || alwaysSave.Contains(DataPrefix.ALL);
        }
        if(!shouldSave) { return; }
        
        string fileName = GetDataFileName(prefix);

        // StringEnumConverter writes enum values by name instead of number.
        JsonConverter[] converters = { new Newtonsoft.Json.Converters.StringEnumConverter() };

        SortedDictionary<string, object> d = new SortedDictionary<string, object>();
        // Keys go into a SortedDictionary so the file lists them in order; values whose text is
        // empty are dropped, and a value whose ToString throws, such as null, is skipped by the
        // catch.
        foreach(string key in data[prefix].Keys) {
            object value = data[prefix][key];
            // required to not break too much
            try {
                if(value.ToString() == "") { continue; }
                d[key] = value;
            }
            catch(System.Exception) {
            }
        }

        string json = JsonConvert.SerializeObject(d, Newtonsoft.Json.Formatting.Indented, converters);
        File.WriteAllText(fileName, json);
    }

    public static Language language {
        get { return (Language)GameData.GetInt(DataPrefix.CLIENT, "language"); }
        set { GameData.SetInt(DataPrefix.CLIENT, "language", (int)value); }
    }

    public static string LG(string ptbr = "", string enus = "") {
        switch(language) {
            case Language.pt_BR: return ptbr;
            case Language.en_US: return enus;
            // Languages without a case return a marked string carrying the language and the
            // English text, which makes them stand out on screen.
            default: return $"??{language}??{enus}??";
        }
    }

    public static List<string> LG(List<string> ptbr = null, List<string> enus = null) {
        switch(language) {
            case Language.pt_BR: return ptbr;
            case Language.en_US: return enus;
            default: return enus;
        }
    }

    public static int GetInt(DataPrefix prefix, string key, int defvalue = 0) {
        Hashtable subdata = LoadData(prefix);
        int value = defvalue;
        // A missing key is given the default in the cache, so later reads return it, but the file
        // only gets it on the next save of this prefix.
        if(subdata.ContainsKey(key)) {
            value = subdata[key].ToString().ToClass<int>();
        }
        else {
            subdata[key] = value;
        }
        return value;
    }

    public static void SetInt(DataPrefix prefix, string key, int value, bool force = false) {
        Hashtable subdata = LoadData(prefix);
        // Unchanged values skip the write: setting 0 on a missing key reads the default 0, finds
        // it equal and returns without saving.
        if(!force) {
            int current = GameData.GetInt(prefix, key);
            if(value == current) { return; }
        }
        subdata[key] = value;
        SaveData(prefix, true);
    }

    public static void SetBool(DataPrefix prefix, string key, bool value, bool force = false) {
        SetInt(prefix, key, value ? 1 : 0, force);
    }

    public static bool GetBool(DataPrefix prefix, string key, bool defvalue = false) {
        return GetInt(prefix, key, defvalue ? 1 : 0) == 1;
    }

    public static void SetString(DataPrefix prefix, string key, string value, bool force = false) {
        Hashtable subdata = LoadData(prefix);
        if(!force) {
            // Using value plus an x as the default means a missing key never equals value, so a
            // new key is stored and passed to SaveData; the placeholder GetString caches is
            // overwritten just below.
            string current = GameData.GetString(prefix, key, $"{value}x");
            if(value == current) { return; }
        }
        subdata[key] = value;
        SaveData(prefix, true);
    }

    public static string GetString(DataPrefix prefix, string key, string defvalue = "") {
        Hashtable subdata = LoadData(prefix);
        string value = defvalue;
        if(subdata.ContainsKey(key)) {
            try {
                value = subdata[key].ToString();
            } catch(System.Exception) {
                Debug.Log($"GAMEDATA.FAILED TO STRINGIFY -> {subdata[key]}");
            }
        }
        else {
            subdata[key] = value;
        }
        return value;
    }

    public static void DeleteKey(DataPrefix prefix, string key) {
        Hashtable subdata = LoadData(prefix);
        if(subdata.ContainsKey(key)) {
            // Only the cache changes; the removal reaches the file on the next save of this
            // prefix.
            subdata.Remove(key);
        }
    }

    public static void DeleteTutorialPrefs(bool full = false) {
        Hashtable subdata = LoadData(DataPrefix.TUTORIAL);
        
        subdata.Clear();

        SaveData(DataPrefix.TUTORIAL);
    }

    /// <summary>
    /// In certain cases we only want to reset Battle-related Pref data, so this method fixes that.
    /// </summary>
    public static void DeleteBattleTutorialPrefs() {

        Hashtable subdata = LoadData(DataPrefix.TUTORIAL);
        // Keys are copied into a separate list first, because removing entries from a Hashtable
        // while enumerating its Keys throws.
        new ArrayList(subdata.Keys).ToArray().ToList<object>().ConvertAll(x => x.ToString()).FindAll(k => k.StartsWith("battle_")).ForEach(k => {
            subdata.Remove(k);
        });

        SaveData(DataPrefix.TUTORIAL);
    }

    /// <summary>
    /// Resets local game datbase.
    /// </summary>
    public static void DeletePlayerPrefs() {
        // Clears the tutorial table, then resets language and directional mode; the final SaveData
        // writes every loaded prefix without the alwaysSave filter.
        DeleteTutorialPrefs(full: true);
        GameData.language = Language.pt_BR;
        SettingsController.directionalMode = ControlDirectional.DEFAULT;
        GameData.SaveData();
    }
}
