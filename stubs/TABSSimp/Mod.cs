// Stand-in for the modding library (TABSSimp): the Mod base class and factions, working on the game's content.
using System.Collections.Generic;
using System.Globalization;
using AssetManagement;
using Landfall.TABS;
using UnityEngine;

namespace TABSSimp
{
    public enum WeaponType
    {
        Melee,
        Ranged
    }

    public class Mod
    {
        // Stored only; this stand-in writes no development output.
        public bool DEV_MODE;

        public ModFaction CreateFaction(string name, Texture2D icon)
        {
            Faction faction = new Faction { Name = name, Icon = icon };
            GameContent.Factions.Add(faction);
            return new ModFaction(faction);
        }

        // Copies the base weapon prefab and its projectile prefab; null when there is no such base.
        public ModWeapon CreateWeapon(string name, string baseName)
        {
            GameObject original = Find(GameContent.Weapons, baseName);
            if (original == null)
            {
                return null;
            }
            GameObject copy = Copy(original, name);
            Weapon weapon = copy.GetComponent<Weapon>();
            if (weapon != null && weapon.projectile != null)
            {
                weapon.projectile = Copy(weapon.projectile, name + " Projectile");
            }
            return new ModWeapon(copy);
        }

        // Copies the base explosion prefab; null when there is no such base.
        public ModExplosion CreateExplosion(string name, string baseName)
        {
            GameObject original = Find(GameContent.Explosions, baseName);
            return original != null ? new ModExplosion(Copy(original, name)) : null;
        }

        public Texture2D GetIcon(string name)
        {
            return Find(GameContent.Icons, name);
        }

        internal static T Find<T>(Dictionary<string, T> content, string name) where T : class
        {
            T found;
            return AssetImporter.Initialized && name != null && content.TryGetValue(name, out found) ? found : null;
        }

        // An inactive copy kept across scene loads, like the game's own prefabs.
        private static GameObject Copy(GameObject original, string name)
        {
            GameObject copy = Object.Instantiate(original);
            copy.name = name;
            Object.DontDestroyOnLoad(copy);
            return copy;
        }
    }

    public class ModFaction
    {
        public readonly Faction internalObject;

        internal ModFaction(Faction faction)
        {
            internalObject = faction;
        }

        public Texture2D Icon { set { internalObject.Icon = value; } }

        // Sets the colour from "#RRGGBB"; the float is ignored.
        public void Color(string hex, float value)
        {
            int rgb = int.Parse(hex.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            internalObject.Color = new UnityEngine.Color((rgb >> 16 & 255) / 255f, (rgb >> 8 & 255) / 255f, (rgb & 255) / 255f);
        }

        // Copies the base unit's blueprint under the new name into this faction and registers it for
        // spawning; null when there is no such base.
        public ModUnit NewUnit(string name, string baseName)
        {
            UnitBlueprint original = Mod.Find(GameContent.Units, baseName);
            if (original == null)
            {
                return null;
            }
            UnitBlueprint blueprint = original.Copy(name);
            internalObject.Units.Add(blueprint);
            GameContent.Units[name] = blueprint;
            return new ModUnit(blueprint);
        }
    }
}
