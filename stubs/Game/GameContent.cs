// Stand-in for the game's content and unit spawning (Landfall.TABS): prefabs, blueprints, icons, factions.
using System.Collections.Generic;
using UnityEngine;

namespace Landfall.TABS
{
    public class Faction
    {
        public string Name;
        public Color Color = Color.white;
        public Texture2D Icon;
        public readonly List<UnitBlueprint> Units = new List<UnitBlueprint>();
    }

    // Built on first use as inactive prefabs kept across scene loads, so they neither run nor show in
    // FindObjectsOfType.
    public static class GameContent
    {
        public static readonly Dictionary<string, GameObject> Weapons = new Dictionary<string, GameObject>();
        public static readonly Dictionary<string, GameObject> Explosions = new Dictionary<string, GameObject>();
        public static readonly Dictionary<string, UnitBlueprint> Units = new Dictionary<string, UnitBlueprint>();
        public static readonly Dictionary<string, Texture2D> Icons = new Dictionary<string, Texture2D>();
        public static readonly List<Faction> Factions = new List<Faction>();

        static GameContent()
        {
            Explosions.Add("ExplosionBombCannon", ExplosionPrefab("ExplosionBombCannon", 120f, 4f));

            GameObject round = Prefab("Tank Round");
            round.AddComponent<Rigidbody>();
            round.AddComponent<SphereCollider>();
            round.AddComponent<MoveTransform>();
            round.AddComponent<RaycastTrail>();
            round.AddComponent<ProjectileHit>().explosion = ExplosionPrefab("Tank Round Explosion", 80f, 6f);

            GameObject barrel = Prefab("Tank Barrel");
            Weapon weapon = barrel.AddComponent<Weapon>();
            weapon.maxRange = 120f;
            weapon.projectile = round;
            Weapons.Add(barrel.name, barrel);

            GameObject soldier = Prefab("Soldier Model");
            Part(soldier, "Body", PrimitiveType.Cube, new Vector3(0f, 1f, 0f), new Vector3(0.5f, 1.6f, 0.3f));
            Units.Add("Soldier", new UnitBlueprint { Entity = new Entity { Name = "Soldier" }, model = soldier });

            // Flattened spheres as wheels, a long box as the barrel.
            GameObject cannon = Prefab("Cannon Model");
            Part(cannon, "Wheel L", PrimitiveType.Sphere, new Vector3(-0.7f, 0.5f, 0f), new Vector3(0.1f, 1f, 1f));
            Part(cannon, "Wheel R", PrimitiveType.Sphere, new Vector3(0.7f, 0.5f, 0f), new Vector3(0.1f, 1f, 1f));
            Part(cannon, "Barrel", PrimitiveType.Cube, new Vector3(0f, 0.8f, 0.6f), new Vector3(0.2f, 0.2f, 1.6f));
            Units.Add("Cannon", new UnitBlueprint { Entity = new Entity { Name = "Cannon" }, health = 400f, rightWeapon = barrel, model = cannon });

            Icons.Add("Cannon", new Texture2D(32, 32, TextureFormat.RGBA32, false) { name = "Cannon" });
        }

        // A unit from the blueprint registered under that name, or else an ordinary foot soldier
        // under that name with that health.
        public static Unit Spawn(string unitName, Team team, Vector3 position, float health = 100f)
        {
            UnitBlueprint blueprint;
            if (!Units.TryGetValue(unitName, out blueprint))
            {
                blueprint = Units["Soldier"].Copy(unitName);
                blueprint.health = health;
            }
            GameObject root = new GameObject(unitName);
            root.transform.position = position;
            GameObject rig = new GameObject("Rig");
            rig.transform.SetParent(root.transform, false);
            rig.transform.localPosition = Vector3.up;
            // A torso around the aim point, reaching 0.9 above and below it.
            rig.AddComponent<BoxCollider>().size = new Vector3(0.6f, 1.8f, 0.4f);

            Unit unit = root.AddComponent<Unit>();
            unit.unitBlueprint = blueprint;
            unit.Team = team;
            unit.data = root.AddComponent<DataHandler>();
            unit.data.health = blueprint.health;
            unit.data.mainRig = rig.AddComponent<Rigidbody>();
            unit.data.healthHandler = root.AddComponent<HealthHandler>();
            unit.data.healthHandler.data = unit.data;

            WeaponHandler weapons = root.AddComponent<WeaponHandler>();
            if (blueprint.rightWeapon != null)
            {
                weapons.rightWeapon = LiveCopy(root, blueprint.rightWeapon, position + Vector3.up * 1.5f).GetComponent<Weapon>();
            }
            if (blueprint.model != null)
            {
                LiveCopy(root, blueprint.model, position);
            }
            return unit;
        }

        // A live copy of a prefab under the unit.
        private static GameObject LiveCopy(GameObject root, GameObject prefab, Vector3 position)
        {
            GameObject copy = Object.Instantiate(prefab, position, Quaternion.identity, root.transform);
            copy.name = prefab.name;
            copy.SetActive(true);
            return copy;
        }

        private static GameObject Prefab(string name)
        {
            GameObject prefab = new GameObject(name);
            prefab.SetActive(false);
            Object.DontDestroyOnLoad(prefab);
            return prefab;
        }

        private static GameObject ExplosionPrefab(string name, float damage, float radius)
        {
            GameObject prefab = Prefab(name);
            Explosion explosion = prefab.AddComponent<Explosion>();
            explosion.damage = damage;
            explosion.radius = radius;
            return prefab;
        }

        // A primitive with a renderer under an inactive model prefab; its collider ends up under the
        // unit, where the plug-in's ground checks skip it.
        private static void Part(GameObject model, string name, PrimitiveType type, Vector3 position, Vector3 scale)
        {
            GameObject part = GameObject.CreatePrimitive(type);
            part.name = name;
            part.transform.SetParent(model.transform, false);
            part.transform.localPosition = position;
            part.transform.localScale = scale;
        }
    }
}
