/*
 * Holds the artillery's tunable explosion and reload values and provides an in-game window to edit
 * them, plus a background loop that equips matching cannon units. SkyfallArtillerySettings binds
 * four BepInEx config entries once Initialize runs with a config present, clamps every read and
 * write, and returns fixed defaults until then. SkyfallRuntimeManager lives on the persistent host
 * and toggles its window with Alt+N. Its sliders write back through Set on every GUI pass. Every
 * 1.25 seconds it scans for live units named "Skyfall Field Cannon", adding the ground-target AI
 * and, where the hierarchy looks like a cannon, the custom visual. The textures and skin it
 * creates are destroyed with it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Landfall.TABS;

namespace VallaTec
{
    internal static class SkyfallArtillerySettings
    {
        internal static BepInEx.Configuration.ConfigFile Config;
        /// <summary>
        /// Null until Initialize runs with a config; all four must be bound for Ready.
        /// </summary>
        static BepInEx.Configuration.ConfigEntry<float> damage, radius, edge, reload;
        /// <summary>
        /// Also sets the radius cap, Max(30, DefaultRadius): a native radius of 40 allows 40, while
        /// 5 allows up to 30. It is 0 before Initialize, so Radius then reads 0.5.
        /// </summary>
        internal static float DefaultRadius { get; private set; }
        internal const float DefaultReloadTime = 7.5f;
        internal static bool Ready { get { return damage != null && radius != null && edge != null && reload != null; } }
        internal static float Damage { get { return Ready ? Mathf.Clamp(damage.Value, 0f, 1000f) : 450f; } }
        internal static float Radius { get { return Ready ? Mathf.Clamp(radius.Value, 0.5f, Mathf.Max(30f, DefaultRadius)) : Mathf.Max(0.5f, DefaultRadius); } }
        /// <summary>
        /// Capped by the current Damage, so the edge never exceeds the center: with damage 300 and
        /// a stored edge of 400, this reads 300.
        /// </summary>
        internal static float EdgeDamage { get { return Ready ? Mathf.Clamp(edge.Value, 0f, Damage) : 60f; } }
        internal static float ReloadTime { get { return Ready ? Mathf.Clamp(reload.Value, 1f, 60f) : DefaultReloadTime; } }

        internal static void Initialize(float nativeRadius)
        {
            // Once bound, later calls change nothing, including DefaultRadius. Without a config,
            // only DefaultRadius is set and a later call can still bind.
            if (Ready) return;
            // Zero or negative radii fall back to 5.
            DefaultRadius = nativeRadius > 0f ? nativeRadius : 5f;
            if (Config == null) return;
            damage = Config.Bind("Explosion", "Damage", 450f, "Maximum in-game HP damage at the center.");
            // The native radius is only the default for a new entry; a value already saved in the
            // config file takes precedence.
            radius = Config.Bind("Explosion", "Radius", DefaultRadius, "Explosion radius in TABS game units.");
            edge = Config.Bind("Explosion", "EdgeDamage", 60f, "In-game HP damage at the edge of the explosion.");
            reload = Config.Bind("Reload", "ReloadTime", DefaultReloadTime, "Seconds between game shots. New reloads use the current value.");
            Debug.Log("[SkyfallArtillery0700] Settings loaded: damage=" + Damage + " radius=" + Radius + " edge=" + EdgeDamage + " native radius=" + DefaultRadius + " reload=" + ReloadTime);
        }

        internal static void Set(float d, float r, float e, float t)
        {
            // Without bound entries there is nothing to write, so slider input is dropped.
            if (!Ready) return;
            d = Mathf.Clamp(d, 0f, 1000f);
            r = Mathf.Clamp(r, 0.5f, Mathf.Max(30f, DefaultRadius));
            // Edge is clamped against the already clamped damage, matching the rule the EdgeDamage
            // getter keeps.
            e = Mathf.Clamp(e, 0f, d);
            // DrawSettings calls Set on every GUI pass, so each entry is assigned only when it
            // really differs.
            if (Mathf.Abs(damage.Value - d) > 0.001f) damage.Value = d;
            if (Mathf.Abs(radius.Value - r) > 0.001f) radius.Value = r;
            if (Mathf.Abs(edge.Value - e) > 0.001f) edge.Value = e;
            t = Mathf.Clamp(t, 1f, 60f);
            if (Mathf.Abs(reload.Value - t) > 0.001f) reload.Value = t;
        }

        /// <summary>
        /// The radius resets to the native explosion radius, not to a fixed number.
        /// </summary>
        internal static void Reset() { Set(450f, DefaultRadius, 60f, DefaultReloadTime); }
    }

    public class SkyfallRuntimeManager : MonoBehaviour
    {
        /// <summary>
        /// Starting position and size; OnGUI shrinks and repositions the window to fit the screen.
        /// </summary>
        Rect settingsWindow = new Rect(30f, 80f, 440f, 495f);
        bool settingsOpen = false;
        GUISkin styledSkin;
        GUIStyle panelStyle, cardStyle, titleStyle, helpStyle, sectionStyle, valueStyle;
        Vector2 menuScroll;
        /// <summary>
        /// Every texture made by MenuTint is kept here so OnDestroy can release it.
        /// </summary>
        readonly List<Texture2D> menuTextures = new List<Texture2D>();

        /// <summary>
        /// A 1x1 texture of one color, stretched as a flat background.
        /// </summary>
        Texture2D MenuTint(Color color)
        {
            Texture2D texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            texture.SetPixel(0, 0, color);
            texture.Apply();
            menuTextures.Add(texture);
            return texture;
        }

        /// <summary>
        /// Copies the source style, then swaps in a flat background with no border and even
        /// padding.
        /// </summary>
        GUIStyle MenuSurface(GUIStyle source, Color color, int pad)
        {
            return new GUIStyle(source)
            {
                normal = { background = MenuTint(color) },
                border = new RectOffset(0, 0, 0, 0),
                padding = new RectOffset(pad, pad, pad, pad)
            };
        }

        void EnsureMenuStyles()
        {
            // Builds the styles only once and keeps them until destruction.
            if (styledSkin != null) return;
            // A copy, so restyling does not alter the game's own skin.
            styledSkin = Instantiate(GUI.skin);
            Color text = new Color(0.94f, 0.96f, 0.99f), muted = new Color(0.68f, 0.73f, 0.80f);
            styledSkin.label.fontSize = 13; styledSkin.label.normal.textColor = text; styledSkin.label.wordWrap = true;
            styledSkin.button.fontSize = 13; styledSkin.button.border = new RectOffset(0, 0, 0, 0);
            styledSkin.button.padding = new RectOffset(8, 8, 5, 5); styledSkin.button.fixedHeight = 0f;
            styledSkin.button.normal.background = MenuTint(new Color(0.19f, 0.22f, 0.27f));
            styledSkin.button.hover.background = MenuTint(new Color(0.26f, 0.30f, 0.37f));
            styledSkin.button.active.background = MenuTint(new Color(0.32f, 0.39f, 0.49f));
            styledSkin.button.normal.textColor = styledSkin.button.hover.textColor = styledSkin.button.active.textColor = styledSkin.button.focused.textColor = text;
            panelStyle = MenuSurface(GUI.skin.window, new Color(0.09f, 0.11f, 0.14f, 0.98f), 12);
            // Every state shares one background, so the window looks the same when focused or
            // clicked.
            panelStyle.onNormal.background = panelStyle.normal.background; panelStyle.focused.background = panelStyle.normal.background;
            panelStyle.onFocused.background = panelStyle.normal.background; panelStyle.active.background = panelStyle.normal.background;
            panelStyle.onActive.background = panelStyle.normal.background;
            cardStyle = MenuSurface(GUI.skin.box, new Color(0.14f, 0.16f, 0.20f), 9);
            titleStyle = new GUIStyle(styledSkin.label) { fontSize = 20, fontStyle = FontStyle.Bold };
            sectionStyle = new GUIStyle(styledSkin.label) { fontSize = 13, fontStyle = FontStyle.Bold };
            helpStyle = new GUIStyle(styledSkin.label) { fontSize = 12, wordWrap = true }; helpStyle.normal.textColor = muted;
            valueStyle = new GUIStyle(styledSkin.label) { fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleRight, wordWrap = false }; valueStyle.normal.textColor = new Color(0.67f, 0.79f, 1f);
        }

        void OnDestroy()
        {
            foreach (Texture2D texture in menuTextures)
                if (texture != null) Destroy(texture);
            menuTextures.Clear();
            // The skin copy is a Unity object made with Instantiate, so it is destroyed explicitly
            // like the textures.
            if (styledSkin != null) Destroy(styledSkin);
        }

        void Update()
        {
            SkyfallBattleGate.Active();
            // Keyboard Alt key, not the Alt modifier.
            if ((Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)) && Input.GetKeyDown(KeyCode.N))
                settingsOpen = !settingsOpen;
        }

        void OnGUI()
        {
            // Nothing is drawn until the settings are bound, since the sliders write through Set.
            if (!settingsOpen || !SkyfallArtillerySettings.Ready) return;
            GUISkin previousSkin = GUI.skin;
            try
            {
                EnsureMenuStyles(); GUI.skin = styledSkin;
                // Fits the window to small screens: on 400x300 it becomes 384x284. On 1280x720 it
                // stays 440x495 and x is capped at 840.
                settingsWindow.width = Mathf.Min(440f, Screen.width - 16f);
                settingsWindow.height = Mathf.Min(495f, Screen.height - 16f);
                settingsWindow.x = Mathf.Clamp(settingsWindow.x, 0f, Mathf.Max(0f, Screen.width - settingsWindow.width));
                settingsWindow.y = Mathf.Clamp(settingsWindow.y, 0f, Mathf.Max(0f, Screen.height - settingsWindow.height));
                // GUI.Window returns the rect after any drag, which keeps the moved position for
                // the next frame.
                settingsWindow = GUI.Window(GetInstanceID(), settingsWindow, DrawSettings, "", panelStyle);
            }
            catch (Exception e)
            {
                Debug.LogWarning("[SkyfallArtillery0700] Settings menu: " + e.Message);
                // Closing the menu stops the same exception from repeating on every GUI pass.
                settingsOpen = false;
            }
            finally
            {
                // Restores the caller's skin even when drawing threw.
                GUI.skin = previousSkin;
                Event current = Event.current;
                // Don't leak clicks and scrolling on the open menu to the game behind it.
                if (current != null && settingsWindow.Contains(current.mousePosition) &&
                    (current.isMouse || current.type == EventType.ScrollWheel))
                {
                    current.Use();
                }
            }
        }

        /// <summary>
        /// Draws a name, value and help text, then a slider. It returns the current value unchanged
        /// unless the slider actually moved, and otherwise snaps to step: with step 0.5, a raw 7.3
        /// gives Round(14.6) = 15, times 0.5 = 7.5.
        /// </summary>
        float SettingSlider(string name, string description, float current, float min, float max, float step, string unit, string format)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(name, sectionStyle);
            GUILayout.FlexibleSpace();
            GUILayout.Label(current.ToString(format) + unit, valueStyle, GUILayout.Width(100f));
            GUILayout.EndHorizontal();
            GUILayout.Label(description, helpStyle);
            // An empty range, such as the edge slider when damage is 0, returns min without
            // drawing a slider.
            if (max <= min) return min;
            float next = GUILayout.HorizontalSlider(current, min, max);
            // An unmoved slider keeps unrounded stored values, such as a native radius of 5.37,
            // instead of snapping them.
            if (Mathf.Abs(next - current) <= 0.0001f) return current;
            return Mathf.Clamp(Mathf.Round(next / step) * step, min, max);
        }

        void DrawSettings(int id)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label("SKYFALL ARTILLERY", titleStyle);
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("Hide", GUILayout.Width(64f))) settingsOpen = false;
            GUILayout.EndHorizontal();
            GUILayout.Label("Settings apply to all Skyfall Field Cannons.", helpStyle);

            // The try/finally keeps EndScrollView paired with BeginScrollView even when a slider
            // throws.
            menuScroll = GUILayout.BeginScrollView(menuScroll);
            try
            {
                GUILayout.BeginVertical(cardStyle);
                GUILayout.Label("EXPLOSION", sectionStyle); GUILayout.Space(4f);
                float d = SettingSlider("Explosion Damage", "Maximum in-game HP damage at the center.", SkyfallArtillerySettings.Damage, 0f, 1000f, 1f, " HP", "F0");
                GUILayout.Space(8f);
                float r = SettingSlider("Blast Radius", "How far the explosion reaches in game units.", SkyfallArtillerySettings.Radius, 0.5f, Mathf.Max(30f, SkyfallArtillerySettings.DefaultRadius), 0.1f, " units", "F1");
                GUILayout.Space(8f);
                // The edge slider's maximum is the damage chosen in this same pass, so lowering
                // damage pulls edge damage down with it.
                float e = SettingSlider("Edge Damage", "Damage at the outer edge of the explosion.", Mathf.Min(SkyfallArtillerySettings.EdgeDamage, d), 0f, d, 1f, " HP", "F0");
                GUILayout.EndVertical();
                GUILayout.Space(6f);
                GUILayout.BeginVertical(cardStyle);
                GUILayout.Label("RELOAD", sectionStyle);
                float t = SettingSlider("Reload Time", "Time between game shots. Lower = faster. Applies to new reloads.", SkyfallArtillerySettings.ReloadTime, 1f, 60f, 0.5f, " sec", "F1");
                GUILayout.EndVertical();
                // Writes all four values each pass; Set only assigns the ones that changed.
                SkyfallArtillerySettings.Set(d, r, e, t);
            }
            finally { GUILayout.EndScrollView(); }
            GUILayout.Space(6f);
            // Runs after this pass's Set, so the sliders show the defaults on the next pass.
            if (GUILayout.Button("Reset to Defaults")) SkyfallArtillerySettings.Reset();
            GUILayout.Label("Settings save automatically.  |  Alt + N  |  v0.7.0", helpStyle);
            // Drag handle along the top of the window.
            GUI.DragWindow(new Rect(0f, 0f, Mathf.Max(0f, settingsWindow.width - 85f), 34f));
        }

        /// <summary>
        /// An endless coroutine. The try/catch wraps only the scan, because C# forbids yield inside
        /// a try that has a catch, and it keeps one failed scan from ending the loop.
        /// </summary>
        IEnumerator Start()
        {
            while (true)
            {
                try { ScanForCannons(); }
                catch (Exception e) { Debug.LogError("[Skyfall] Runtime scan failed: " + e); }
                yield return new WaitForSeconds(1.25f);
            }
        }

        void ScanForCannons()
        {
            // Returns only active loaded objects, so inactive units are picked up on a later scan
            // once active.
            MonoBehaviour[] all = FindObjectsOfType<MonoBehaviour>();
            for (int i = 0; i < all.Length; i++)
            {
                MonoBehaviour component = all[i];
                // Checks the exact type name before casting, so components whose type is named
                // anything but "Unit" are skipped.
                if (component == null || component.GetType().Name != "Unit") continue;
                Unit unit = component as Unit;
                if (unit == null || unit.unitBlueprint == null || unit.unitBlueprint.Entity == null) continue;
                string unitName = unit.unitBlueprint.Entity.Name;
                bool skyfallCannon = unitName == "Skyfall Field Cannon";

                // Dead or data-less units are left alone, so nothing is added to corpses.
                if (!skyfallCannon || unit.data == null || unit.data.Dead) continue;

                // Adds the AI once per unit; later scans find it and skip.
                if (component.GetComponent<SkyfallArtilleryGroundTargetAI>() == null)
                {
                    component.gameObject.AddComponent<SkyfallArtilleryGroundTargetAI>();
                    Debug.Log("[SkyfallArtillery066] Indirect-fire controller added: " + unitName);
                }

                Transform root = component.transform.root;
                if (root == null) continue;
                // Adds the visual once per root, checking inactive children too, and only when the
                // hierarchy passes the cannon check.
                if (root.GetComponentInChildren<SkyfallFieldGunVisual>(true) == null && LooksLikeSkyfallCannon(root))
                {
                    root.gameObject.AddComponent<SkyfallFieldGunVisual>();
                    Debug.Log("[Skyfall] Attached custom field-gun model to: " + root.name);
                }
            }
        }

        /// <summary>
        /// Needs a weapon on either hand with maxRange of at least 350, then a name match on the
        /// root or on any part.
        /// </summary>
        bool LooksLikeSkyfallCannon(Transform root)
        {
            bool ranged = false;
            WeaponHandler[] handlers = root.GetComponentsInChildren<WeaponHandler>(true);
            for (int i = 0; i < handlers.Length; i++)
            {
                if (handlers[i] == null) continue;
                if ((handlers[i].rightWeapon != null && handlers[i].rightWeapon.maxRange >= 350f) ||
                    (handlers[i].leftWeapon != null && handlers[i].leftWeapon.maxRange >= 350f))
                {
                    ranged = true;
                    break;
                }
            }
            if (!ranged) return false;
            // A root named "SkyfallUnit" passes here through "skyfall", without the part search.
            string rootName = root.name != null ? root.name.ToLowerInvariant() : string.Empty;
            if (rootName.Contains("cannon") || rootName.Contains("skyfall")) return true;

            // The root may not be named after the cannon; fall back to recognizable part names.
            Transform[] parts = root.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i].name != null ? parts[i].name.ToLowerInvariant() : string.Empty;
                if (part.Contains("cannon") || part.Contains("wheel") || part.Contains("barrel")) return true;
            }
            return false;
        }
    }
}
