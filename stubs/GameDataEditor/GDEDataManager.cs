// Stand-in for Game Data Editor's runtime: GDEDataManager reads GDE's JSON from Resources, IGDEData and the Dictionary helpers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using UnityEngine;

namespace GameDataEditor
{
    public class IGDEData
    {
        public string Key { get; set; }
        public virtual void LoadFromDict(string dataKey, Dictionary<string, object> dict) { Key = dataKey; }
    }

    public static class GDEDataManager
    {
        const string SchemaPrefix = "_gdeSchema_";
        // Every top-level key of the file (entries, and schemas as "_gdeSchema_<name>") to its fields, in file order.
        public static Dictionary<string, object> DataDictionary;

        /// <summary>
        /// The encrypted argument is ignored, so the text asset is always parsed as plain JSON;
        /// Game Data Editor's own Init reads an encrypted data file when it is set.
        /// </summary>
        public static bool Init(string filePath, bool encrypted = false)
        {
            DataDictionary = null;
            var asset = Resources.Load(filePath, typeof(TextAsset)) as TextAsset;
            if (asset == null) { Engine.Trace("[gde] no data file " + filePath); return false; }
            try
            {
                var data = new Dictionary<string, object>();
                using (JsonDocument doc = JsonDocument.Parse(asset.text))
                    foreach (JsonProperty entry in doc.RootElement.EnumerateObject())
                    {
                        var fields = new Dictionary<string, object>();
                        foreach (JsonProperty f in entry.Value.EnumerateObject()) fields[f.Name] = Value(f.Value);
                        data[entry.Name] = fields;
                    }
                DataDictionary = data;
                Engine.Trace("[gde] loaded " + filePath + ": " + data.Count + " keys");
                return true;
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException)
            {
                Engine.Trace("[gde] bad data file " + filePath + ": " + e.Message);
                return false;
            }
        }

        static object Value(JsonElement v)
        {
            switch (v.ValueKind)
            {
                case JsonValueKind.String: return v.GetString();
                case JsonValueKind.Number: return v.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.Array:
                    var list = new List<string>();
                    foreach (JsonElement e in v.EnumerateArray()) list.Add(e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText());
                    return list;
                default: return v.GetRawText();
            }
        }

        public static bool GetAllDataKeysBySchema(string schema, ref List<string> keys)
        {
            if (DataDictionary == null || !DataDictionary.ContainsKey(SchemaPrefix + schema)) return false;
            var found = new List<string>();
            foreach (var entry in DataDictionary)
                if (entry.Value is Dictionary<string, object> fields && fields.TryGetValue("_gdeSchema", out object s) && (s as string) == schema) found.Add(entry.Key);
            keys = found;
            return true;
        }
    }

    public static class GDEExtensions
    {
        public static bool TryGetCustom<T>(this Dictionary<string, object> dict, string key, out T data) where T : IGDEData, new()
        {
            data = default(T);
            if (!dict.TryGetValue(key, out object entry) || !(entry is Dictionary<string, object> fields)) return false;
            data = new T();
            data.LoadFromDict(key, fields);
            return true;
        }

        public static bool TryGetString(this Dictionary<string, object> dict, string field, out string value)
        {
            value = dict.TryGetValue(field, out object v) ? Convert.ToString(v, CultureInfo.InvariantCulture) : null;
            return value != null;
        }

        public static bool TryGetStringList(this Dictionary<string, object> dict, string field, out List<string> value)
        {
            value = dict.TryGetValue(field, out object v) ? v as List<string> : null;
            return value != null;
        }
    }
}
