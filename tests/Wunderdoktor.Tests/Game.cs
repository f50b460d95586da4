// Drives the host's scene the way the host does: a fresh start with its own data folder, then the player's input lines.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Wunderdoktor.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Wunderdoktor.Tests
{
    public static class Game
    {
        /// <summary>
        /// The current test's data folder. Start(keepSaves: true) keeps using it.
        /// </summary>
        public static string Folder;

        // A new start of the game; a new data folder unless keepSaves.
        public static void Start(bool keepSaves = false)
        {
            // On the very first call Folder is null, so even keepSaves gets a new folder.
            if (!keepSaves || Folder == null)
            {
                Folder = Path.Combine(Path.GetTempPath(), "wunderdoktor-tests", Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(Folder);
            }
            // Save files land beside the folder as "save-<name>.wds", for example Folder +
            // "/save-session-savegame.wds".
            Environment.SetEnvironmentVariable("WUNDERDOKTOR_DATA", Path.Combine(Folder, "save"));
            Engine.Echo = false;
            // A fixed seed makes random choices repeat from run to run.
            UnityEngine.Random.InitState(1);
            Player.Start();
        }

        public static void Play(params string[] lines)
        {
            // A refused line fails the test and names the line.
            foreach (string line in lines) Assert.True(Player.Execute(line), "host refused: " + line);
        }

        /// <summary>
        /// These are substring matches, so "[shake]" matches every shake line whatever its numbers.
        /// </summary>
        public static bool Logged(string text) { return Engine.Lines.Any(l => l.Contains(text)); }
        public static int Count(string text) { return Engine.Lines.Count(l => l.Contains(text)); }
        public static T Get<T>(string name) where T : Component { return Player.Find(name).GetComponent<T>(); }

        // From the menu through the train to the bell of the patient at act/position (the cheats where not 1/1), ringing it.
        public static void NewGameAt(int act = 1, int position = 1)
        {
            // The cheats must come before StartNewGamePre so that it starts at that act and
            // position.
            if (act != 1 || position != 1) Play("call system CheatAct " + act, "call system CheatPos " + position);
            Play("call system StartNewGamePre " + act, "call system StartNewGame", "wait 10", "click bell", "wait 6");
        }

        // The first patient's needle wound at slot-head-2, stitched point by point with the button held.
        public static readonly string[] SutureFirstWound = { "mouse -0.1 1.6", "down", "wait 0.2", "mouse 0.2 1.6", "wait 0.2", "mouse 0.5 1.6", "wait 0.2", "up" };
    }
}
