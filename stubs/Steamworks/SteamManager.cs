// Stand-in for Steamworks.NET's SteamManager helper script: Steam counts as running when WUNDERDOKTOR_STEAM names a folder,
// which plays the Steam client's part.
using System;
using System.IO;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static bool Initialized { get { return Folder != null; } }

    internal static string Folder
    {
        get
        {
            string dir = Environment.GetEnvironmentVariable("WUNDERDOKTOR_STEAM");
            if (string.IsNullOrEmpty(dir)) return null;
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
