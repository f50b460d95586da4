// Stand-in for Steamworks.NET: remote storage as files in <WUNDERDOKTOR_STEAM>/remote/, the persona and Steam ID,
// and user stats and achievements kept in <WUNDERDOKTOR_STEAM>/stats.txt ("name=value" lines).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
        public override string ToString() { return m_SteamID.ToString(); }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            if (!SteamManager.Initialized) return string.Empty;
            string name = Environment.GetEnvironmentVariable("WUNDERDOKTOR_STEAM_NAME");
            return string.IsNullOrEmpty(name) ? Environment.UserName : name;
        }
    }

    public static class SteamUser
    {
        // An individual account ID (76561197960265728 + account number), the account number hashed (FNV-1a) from the persona name.
        public static CSteamID GetSteamID()
        {
            if (!SteamManager.Initialized) return new CSteamID(0);
            uint hash = 2166136261;
            foreach (char c in SteamFriends.GetPersonaName()) hash = (hash ^ c) * 16777619;
            return new CSteamID(76561197960265728UL + hash);
        }
    }

    public static class SteamRemoteStorage
    {
        static string PathOf(string name)
        {
            string dir = Path.Combine(SteamManager.Folder, "remote");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        public static bool IsCloudEnabledForAccount() { return SteamManager.Initialized; }
        public static bool IsCloudEnabledForApp() { return SteamManager.Initialized; }
        public static bool FileExists(string name) { return SteamManager.Initialized && File.Exists(PathOf(name)); }
        public static int GetFileSize(string name) { return FileExists(name) ? (int)new FileInfo(PathOf(name)).Length : 0; }

        public static int FileRead(string name, byte[] data, int cubDataToRead)
        {
            if (!FileExists(name)) return 0;
            byte[] bytes = File.ReadAllBytes(PathOf(name));
            int n = Math.Min(Math.Min(bytes.Length, cubDataToRead), data.Length);
            Array.Copy(bytes, data, n);
            Engine.Trace("[steam] read " + name + " (" + n + " bytes)");
            return n;
        }

        public static bool FileWrite(string name, byte[] data, int cubData)
        {
            if (!SteamManager.Initialized) return false;
            using (FileStream f = File.Create(PathOf(name))) f.Write(data, 0, cubData);
            Engine.Trace("[steam] write " + name + " (" + cubData + " bytes)");
            return true;
        }

        public static bool FileDelete(string name)
        {
            if (!FileExists(name)) return false;
            File.Delete(PathOf(name));
            Engine.Trace("[steam] delete " + name);
            return true;
        }
    }

    // Set* change the values held here; StoreStats writes them to stats.txt; RequestCurrentStats reads them back.
    public static class SteamUserStats
    {
        static Dictionary<string, int> values;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(SteamManager.Folder, "stats.txt"); } }

        static Dictionary<string, int> Values()
        {
            if (loadedFrom == FilePath) return values;
            values = new Dictionary<string, int>();
            loadedFrom = FilePath;
            if (File.Exists(loadedFrom))
                foreach (string line in File.ReadAllLines(loadedFrom))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0 && int.TryParse(line.Substring(eq + 1), out int v)) values[line.Substring(0, eq)] = v;
                }
            return values;
        }

        public static bool RequestCurrentStats()
        {
            if (!SteamManager.Initialized) return false;
            // Steam answers this call later through a callback; here the file is reread at once,
            // and the Get and Set calls below work even without this call, whereas Steam's fail
            // until stats have arrived.
            loadedFrom = null;
            Engine.Trace("[steam] stats loaded: " + Values().Count);
            return true;
        }

        public static bool GetAchievement(string name, out bool achieved)
        {
            // Any name is accepted here: an unknown one reads as not achieved and the call returns
            // true, whereas Steam returns false for a name the app does not define.
            achieved = SteamManager.Initialized && Values().TryGetValue(name, out int v) && v == 1;
            return SteamManager.Initialized;
        }

        public static bool SetAchievement(string name)
        {
            if (!SteamManager.Initialized) return false;
            Values()[name] = 1;
            Engine.Trace("[steam] achievement " + name);
            return true;
        }

        public static bool GetStat(string name, out int data)
        {
            data = 0;
            if (!SteamManager.Initialized) return false;
            Values().TryGetValue(name, out data);
            return true;
        }

        public static bool SetStat(string name, int data)
        {
            if (!SteamManager.Initialized) return false;
            // Any name is stored here, whereas Steam's SetStat returns false for a stat the app
            // does not define.
            Values()[name] = data;
            Engine.Trace("[steam] stat " + name + "=" + data);
            return true;
        }

        public static bool StoreStats()
        {
            if (!SteamManager.Initialized) return false;
            var lines = new List<string>();
            foreach (var kv in Values()) lines.Add(kv.Key + "=" + kv.Value);
            File.WriteAllLines(FilePath, lines);
            Engine.Trace("[steam] stats stored: " + string.Join(", ", lines));
            return true;
        }
    }
}
