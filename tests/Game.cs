using System;
using System.Collections.Generic;
using System.IO;
using Landfall.TABS;
using Landfall.TABS.GameState;
using UnityEngine;
using VallaTec;
using Xunit;

// The plug-in's statics hold its settings and runtime host, as in the game, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SkyfallArtillery.Tests
{
    // The host's part: loads the plug-in once per run, as the loader does, over a config file that a
    // user edited by hand, and lays a new scene for each test.
    internal static class Game
    {
        internal static readonly List<KeyValuePair<float, string>> Log = new List<KeyValuePair<float, string>>();
        internal static readonly string[] LoadLog;
        internal static GameStateManager State;

        internal static string ConfigFile
        {
            get { return Path.Combine(BepInEx.Paths.ConfigPath, "skyfall.tabs.artillery.cfg"); }
        }

        static Game()
        {
            Application.logMessageReceived += (text, stack, type) => Log.Add(new KeyValuePair<float, string>(Time.time, type + ": " + text));
            BepInEx.Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "skyfall-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(BepInEx.Paths.ConfigPath);
            File.WriteAllText(ConfigFile, "[Explosion]\nDamage = -50\nRadius = 100\nEdgeDamage = 9000\n\n[Reload]\nReloadTime = 0.2\n");
            GameObject manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            manager.AddComponent<Launcher>();
            LoadLog = Log.ConvertAll(entry => entry.Value).ToArray();
        }

        // A flat ground whose top is at y = 0, the game in placement and the settings at their defaults.
        internal static void NewScene()
        {
            EngineHost.LoadScene();
            Box(new Vector3(0f, -0.5f, 0f), new Vector3(2000f, 1f, 2000f));
            State = new GameStateManager { GameState = GameState.PlacementState };
            ServiceLocator.Register(State);
            SkyfallArtillerySettings.Reset();
            EngineHost.Frame();
        }

        internal static GameObject Box(Vector3 position, Vector3 scale)
        {
            GameObject box = new GameObject("Box");
            box.AddComponent<BoxCollider>();
            box.transform.position = position;
            box.transform.localScale = scale;
            return box;
        }

        internal static Unit Spawn(string name, Team team, float x, float z, float y = 0f)
        {
            return GameContent.Spawn(name, team, new Vector3(x, y, z), 1000f);
        }

        internal static Unit Cannon(float x = 0f, float z = 0f)
        {
            return Spawn("Skyfall Field Cannon", Team.Red, x, z);
        }

        internal static void Battle()
        {
            State.GameState = GameState.BattleState;
        }

        // Runs frames until the condition holds; false when the time runs out first.
        internal static bool RunUntil(Func<bool> done, float seconds)
        {
            float end = Time.time + seconds;
            while (!done())
            {
                if (Time.time >= end) return false;
                EngineHost.Frame();
            }
            return true;
        }

        // The game times of the log lines since mark that hold the text.
        internal static List<float> Times(int mark, string text)
        {
            List<float> times = new List<float>();
            for (int index = mark; index < Log.Count; index++)
                if (Log[index].Value.Contains(text)) times.Add(Log[index].Key);
            return times;
        }
    }
}
