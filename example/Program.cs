// The example host: it loads the plug-in as the BepInEx loader does, lays a flat ground, and then
// plays a battle from commands read on standard input, e.g. `dotnet run --project example < example/battle.txt`.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Landfall.TABS;
using UnityEngine;
using States = Landfall.TABS.GameState;

/// <summary>
/// Reads one command per line from standard input until it ends; each line is echoed, split into
/// words and run, and a failed command is reported without stopping the ones after it.
/// </summary>
static class Program
{
    /// <summary>
    /// The one manager that Main registers with ServiceLocator; the battle and placement commands
    /// change this same instance.
    /// </summary>
    static States.GameStateManager gameState;

    static void Main(string[] args)
    {
        // The loader's part: its config folder, then Launcher added to a manager object.
        BepInEx.Paths.ConfigPath = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine("BepInEx", "config"));
        GameObject manager = new GameObject("BepInEx_Manager");
        // Marked to outlive scene loads, so EngineHost.LoadScene keeps the manager and its
        // Launcher.
        UnityEngine.Object.DontDestroyOnLoad(manager);
        manager.AddComponent<VallaTec.Launcher>();

        // The game's part: a flat static ground whose top is at y = 0, and the placement state.
        GameObject ground = new GameObject("Ground");
        ground.AddComponent<BoxCollider>();
        // Centred at y = -0.5 with height 1, the box reaches from y = -1 to 0, and the 2000 scale
        // gives it 1000 on each side of the origin in x and z.
        ground.transform.position = new Vector3(0f, -0.5f, 0f);
        ground.transform.localScale = new Vector3(2000f, 1f, 2000f);
        gameState = new States.GameStateManager { GameState = States.GameState.PlacementState };
        ServiceLocator.Register(gameState);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped before the echo, so comments in a
            // script leave no output.
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + line);
            try
            {
                Execute(Split(line));
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                Console.WriteLine("bad number in: " + line);
            }
            catch (Exception e)
            {
                Console.WriteLine("command failed: " + e.GetType().Name + ": " + e.Message);
            }
        }
    }

    static void Execute(List<string> words)
    {
        // Split always returns at least one word here, because the trimmed line is non-empty and
        // does not start with a space, so a[0] exists.
        string[] a = words.ToArray();
        switch (a[0])
        {
            // The words are name, team, x, y, z and an optional health: "spawn Cannon red 0 0 10"
            // has six words and health 100, yet GameContent.Spawn gives the Cannon its blueprint's
            // 400, since health applies only to names without a blueprint.
            case "spawn" when a.Length == 6 || a.Length == 7:
                string team = a[2].ToLowerInvariant();
                if (team != "red" && team != "blue")
                {
                    Console.WriteLine("unknown team: " + a[2] + " (red or blue)");
                    return;
                }
                Vector3 at = new Vector3(Number(a[3]), Number(a[4]), Number(a[5]));
                float health = a.Length == 7 ? Number(a[6]) : 100f;
                GameContent.Spawn(a[1], team == "red" ? Team.Red : Team.Blue, at, health);
                break;
            case "battle":
                // Only the state changes; no frame runs until a run, key, slider, click or window
                // command.
                gameState.GameState = States.GameState.BattleState;
                break;
            case "placement":
                gameState.GameState = States.GameState.PlacementState;
                break;
            case "run" when a.Length == 2:
                EngineHost.Run(Number(a[1]));
                break;
            case "key" when a.Length == 2:
                List<KeyCode> keys = new List<KeyCode>();
                foreach (string name in a[1].Split('+'))
                {
                    KeyCode key;
                    // "alt" maps to LeftAlt, and other names go through Enum.TryParse ignoring
                    // case, so "alt+k" presses LeftAlt and K together.
                    if (name.ToLowerInvariant() == "alt")
                    {
                        key = KeyCode.LeftAlt;
                    }
                    else if (!Enum.TryParse(name, true, out key))
                    {
                        Console.WriteLine("unknown key: " + name);
                        return;
                    }
                    keys.Add(key);
                }
                EngineHost.PressKeys(keys.ToArray());
                // Pressed keys are queued and count as down only during the next frame, so one
                // frame runs now.
                EngineHost.Frame();
                break;
            case "slider" when a.Length == 3:
                // Sliders are numbered from 1 in the order drawn; the value reaches that slider in
                // the OnGUI of the frame run next.
                EngineHost.MoveSlider(int.Parse(a[1], CultureInfo.InvariantCulture), Number(a[2]));
                EngineHost.Frame();
                break;
            case "click" when a.Length == 2:
                EngineHost.ClickButton(a[1]);
                EngineHost.Frame();
                break;
            case "window":
                // One frame, so the lines show what the window draws now.
                EngineHost.Frame();
                // An empty record means nothing drew in OnGUI, which is reported as a closed
                // window.
                Console.WriteLine(EngineHost.LastDraw.Count == 0 ? "settings window: closed" : string.Join(Environment.NewLine, EngineHost.LastDraw));
                break;
            case "units":
                foreach (Unit unit in UnityEngine.Object.FindObjectsOfType<Unit>())
                {
                    // Falls back to the object's name when the blueprint or its entity is missing.
                    string name = unit.unitBlueprint?.Entity?.Name ?? unit.name;
                    bool controller = unit.GetComponent<VallaTec.SkyfallArtilleryGroundTargetAI>() != null;
                    bool model = unit.transform.root.GetComponentInChildren<VallaTec.SkyfallFieldGunVisual>(true) != null;
                    Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}: team {1}, health {2:0.#}, {3}, controller {4}, field-gun model {5}",
                        name, unit.Team, unit.data.health, unit.data.Dead ? "dead" : "alive", controller ? "yes" : "no", model ? "yes" : "no"));
                }
                break;
            case "config":
                string file = Path.Combine(BepInEx.Paths.ConfigPath, "skyfall.tabs.artillery.cfg");
                Console.WriteLine(File.Exists(file) ? File.ReadAllText(file).TrimEnd() : "no config file at " + file);
                break;
            default:
                Console.WriteLine("unknown command or wrong number of words: " + string.Join(" ", a));
                break;
        }
    }

    static float Number(string text)
    {
        // The invariant culture makes the dot the decimal mark everywhere; Float allows a sign, an
        // exponent and surrounding spaces, but no thousands separators.
        return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    // Words split at spaces; a name with spaces goes in double quotes.
    static List<string> Split(string line)
    {
        List<string> words = new List<string>();
        string word = null;
        bool quoted = false;
        // Quotes are dropped and only switch whether a space splits: 'spawn "Big Gun" red' gives
        // spawn, Big Gun and red; several spaces in a row split once, and an unclosed quote keeps
        // the rest of the line as one word.
        foreach (char c in line)
        {
            if (c == '"')
            {
                quoted = !quoted;
                // Starting the word here lets an empty pair of quotes still give an empty word.
                word = word ?? "";
            }
            else if (c == ' ' && !quoted)
            {
                if (word != null)
                {
                    words.Add(word);
                }
                word = null;
            }
            else
            {
                word = (word ?? "") + c;
            }
        }
        if (word != null)
        {
            words.Add(word);
        }
        return words;
    }
}
