/*
 * Registers a BepInEx plugin that, when constructed, gives its config file to the shared settings,
 * starts asset import, creates one persistent runtime host, and then builds the mod content
 * through Main. Main creates a faction and makes a long-range weapon from the base game's tank
 * barrel. It attaches an arc component and an explosion prefab to the weapon's projectile, seeds
 * the settings with that explosion's radius, and stores the projectile prefab in the ground-target
 * AI's static field. It then registers a cannon unit carrying the weapon. Registration stops at
 * the first missing piece with a logged error, and any exception is caught and logged.
 */
using System;
using UnityEngine;
using Landfall.TABS;

namespace VallaTec
{
    [BepInEx.BepInPlugin("skyfall.tabs.artillery", "Skyfall Artillery Prototype", "0.7.0")]
    public class Launcher : BepInEx.BaseUnityPlugin
    {
        /// <summary>
        /// Static, so a second Launcher construction skips making another host and manager.
        /// </summary>
        static bool bootstrapped = false;

        public Launcher()
        {
            Debug.Log("[Skyfall] Loading TABS artillery v0.7.0 (public release)...");
            // Must come before new Main(), because SkyfallArtillerySettings.Initialize binds no
            // config entries while Config is still null.
            SkyfallArtillerySettings.Config = Config;
            AssetManagement.AssetImporter.Initialize();
            if (!bootstrapped)
            {
                bootstrapped = true;
                GameObject host = new GameObject("SkyfallRuntime");
                // Keeps the manager alive across scene loads, so its scan loop and settings menu
                // persist between battles.
                UnityEngine.Object.DontDestroyOnLoad(host);
                host.AddComponent<SkyfallRuntimeManager>();
            }
            new Main();
        }
    }

    public class Main : TABSSimp.Mod
    {
        public Main()
        {
            // Disable the noisy development logging to keep the log clean.
            DEV_MODE = false;
            try
            {
                TABSSimp.ModFaction faction = CreateFaction("Skyfall Artillery", null);
                if (faction == null)
                {
                    Debug.LogError("[Skyfall] Could not create the faction.");
                    return;
                }
                // Dark green #65735E.
                faction.Color("#65735E", 0f);
                faction.Icon = GetIcon("Cannon");

                var weapon = CreateWeapon("Skyfall High-Arc Tank Weapon", "Tank Barrel");
                // Later steps write Ranged fields and the projectile object, so anything but a
                // ranged weapon with a projectile aborts registration before any unit exists.
                if (weapon == null || weapon.Type != TABSSimp.WeaponType.Ranged ||
                    weapon.Ranged == null || weapon.Ranged.Projectile == null)
                {
                    Debug.LogError("[Skyfall] 'Tank Barrel' not found or not ranged. Turn DEV_MODE on and inspect MFDPrints/weapons.txt.");
                    return;
                }

                // Very long reload: max AI range and slow fire.
                weapon.Cooldown = 3600f;
                weapon.AttackRange = 420f;
                weapon.StartCooldown = true;
                weapon.Ranged.ProjectileAmount = 1;
                weapon.Ranged.Spread = 0f;
                weapon.Ranged.Recoil = 0f;

                // Increase the shell's visible size.
                var projectileWrapper = weapon.Ranged.Projectile;
                projectileWrapper.Size = 0.8f;

                // Prefer the native Tank Round explosion; fall back to the Bomb Cannon one.
                var explosionWrapper = projectileWrapper.Explosion;
                if (explosionWrapper == null || explosionWrapper.internalObject == null)
                {
                    Debug.LogWarning("[Skyfall] No native Tank Round explosion wrapper; using Bomb Cannon fallback.");
                    // The 5-unit radius is only set on this fallback; a native explosion keeps its
                    // own radius.
                    explosionWrapper = CreateExplosion("Skyfall Tank-Like Impact", "ExplosionBombCannon");
                    if (explosionWrapper != null) explosionWrapper.Radius = 5f;
                }

                var arc = projectileWrapper.internalObject.AddComponent<SkyfallTankArc>();
                arc.ExplosionPrefab = explosionWrapper != null ? explosionWrapper.internalObject : null;
                // Searches inactive children too. A missing prefab or component gives 5, which
                // then becomes the default and the lower bound of the radius cap in the settings.
                Explosion explosionComponent = arc.ExplosionPrefab != null ? arc.ExplosionPrefab.GetComponentInChildren<Explosion>(true) : null;
                SkyfallArtillerySettings.Initialize(explosionComponent != null ? explosionComponent.radius : 5f);

                SkyfallArtilleryGroundTargetAI.ProjectilePrefab = projectileWrapper.internalObject;

                if (arc.ExplosionPrefab == null)
                {
                    Debug.LogWarning("[Skyfall] No explosion prefab found. Impact may remove the shell without an effect.");
                }

                // This name must match the string ScanForCannons compares against, or the runtime
                // never equips these units.
                var unit = faction.NewUnit("Skyfall Field Cannon", "Cannon");
                if (unit != null)
                {
                    unit.Health = 200f;
                    unit.Cost = 1600;
                    unit.Mass = 5f;
                    // Near zero, so the cannon stays almost stationary.
                    unit.Speed = 0.01f;
                    unit.Icon = GetIcon("Cannon");
                    unit.RightWeapon = weapon;
                }
                Debug.Log("[SkyfallArtillery067] Registered field cannon; authorized one-shot indirect fire active.");
            }
            catch (Exception e)
            {
                Debug.LogError("[Skyfall] v0.6 registration failed: " + e);
            }
        }
    }
}
