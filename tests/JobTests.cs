/*
 * Drives the plug-in through whole scenes. Each test starts a fresh scene with Game.NewScene and
 * places units with Game.Spawn or Game.Cannon. It then advances simulated time with
 * EngineHost.Run, EngineHost.Frame or Game.RunUntil, and reads the outcome from unit data, scene
 * objects, the config file and the log. A mark is taken from Game.Log.Count just before the
 * action, so Game.Times(mark, text) returns only the times of matching lines logged after it.
 * Those times are compared with Time.time as read when Game.Battle starts.
 */
using System;
using System.IO;
using System.Linq;
using Landfall.TABS;
using UnityEngine;
using VallaTec;
using Xunit;

namespace SkyfallArtillery.Tests
{
    // One test a job, through the plug-in as the loader and the game join it.
    public class JobTests
    {
        /// <summary>
        /// Loading must register the field cannon with 200 health and a 420 range, and give the AI
        /// a projectile prefab carrying SkyfallTankArc. It must also take the default radius from
        /// the stock round and write it to the config file.
        /// </summary>
        [Fact]
        public void LoadingRegistersTheCannonAndBindsTheSettingsOnce()
        {
            Game.NewScene();
            Assert.Contains(Game.LoadLog, line => line.Contains("Registered field cannon"));
            Assert.DoesNotContain(Game.LoadLog, line => line.StartsWith("Error"));
            Unit cannon = Game.Cannon();
            Assert.Equal(200f, cannon.data.health);
            Assert.Equal(420f, cannon.GetComponentInChildren<WeaponHandler>().rightWeapon.maxRange);
            Assert.NotNull(SkyfallArtilleryGroundTargetAI.ProjectilePrefab.GetComponent<SkyfallTankArc>());

            // The expected radius comes from the stock Tank Barrel's round, through its
            // ProjectileHit explosion, so the check follows whatever the game data holds rather
            // than a fixed number.
            GameObject nativeRound = GameContent.Weapons["Tank Barrel"].GetComponent<Weapon>().projectile;
            float nativeRadius = nativeRound.GetComponent<ProjectileHit>().explosion.GetComponent<Explosion>().radius;
            Assert.True(SkyfallArtillerySettings.Ready);
            Assert.Equal(nativeRadius, SkyfallArtillerySettings.DefaultRadius);
            Assert.Contains("Radius = " + nativeRadius, File.ReadAllText(Game.ConfigFile));

            // A second load, as when the loader constructs the plug-in again, makes no second host.
            new GameObject("Second manager").AddComponent<Launcher>();
            // FindObjectsOfType counts every instance in the scene, so a second host created by
            // the extra Launcher would fail here.
            Assert.Single(UnityEngine.Object.FindObjectsOfType<SkyfallRuntimeManager>());
        }

        [Fact]
        public void TheScanEquipsOnlyLivingFieldCannons()
        {
            Game.NewScene();
            Unit cannon = Game.Cannon();
            // A second field cannon at x 20, marked dead before the scan can reach it.
            Unit wreck = Game.Cannon(20f, 0f);
            wreck.data.Dead = true;
            Unit soldier = Game.Spawn("Soldier", Team.Red, 5f, 0f);
            // A stock unit named Cannon, which is a different unit from the field cannon and must
            // stay untouched.
            Unit gun = Game.Spawn("Cannon", Team.Red, 10f, 0f);

            // Advances 2.55 s in two steps before checking; Assert.Single also fails if a later
            // scan equips the same cannon twice.
            EngineHost.Run(1.25f);
            EngineHost.Run(1.3f);
            Assert.Single(cannon.GetComponentsInChildren<SkyfallArtilleryGroundTargetAI>(true));
            Assert.Single(cannon.GetComponentsInChildren<SkyfallFieldGunVisual>(true));
            foreach (Unit other in new[] { wreck, soldier, gun })
            {
                // includeInactive is true, so even a disabled AI or visual on these units fails
                // the test.
                Assert.Empty(other.GetComponentsInChildren<SkyfallArtilleryGroundTargetAI>(true));
                Assert.Empty(other.GetComponentsInChildren<SkyfallFieldGunVisual>(true));
            }
        }

        [Fact]
        public void TheFieldGunModelReplacesTheUnitsLookAndStandsOnTheGround()
        {
            Game.NewScene();
            // Spawned 0.3 above the ground, so the model must come down to it.
            Unit cannon = Game.Spawn("Skyfall Field Cannon", Team.Red, 0f, 0f, 0.3f);
            GameObject dust = new GameObject("Dust");
            dust.transform.SetParent(cannon.transform, false);
            dust.AddComponent<ParticleSystem>();
            // Snapshot taken before the model is built, so the check below covers only the unit's
            // own renderers and the dust: particle renderers must stay on and every other renderer
            // must be turned off.
            Renderer[] original = cannon.GetComponentsInChildren<Renderer>(true);
            int mark = Game.Log.Count;

            // Waits up to 3 s of simulated time for a grounding line logged after the mark.
            Assert.True(Game.RunUntil(() => Game.Times(mark, "model grounded").Count > 0, 3f));
            Transform model = cannon.GetComponentsInChildren<Transform>(true).Single(part => part.name == "SkyfallFieldGunModel_v063");
            Assert.Equal(cannon.transform, model.parent);
            Assert.Contains(model.GetComponentsInChildren<Renderer>(true), renderer => renderer.name == "LongGunBarrel" && renderer.enabled);
            Assert.All(original, renderer => Assert.Equal(renderer is ParticleSystemRenderer, renderer.enabled));
            // The wheel and trail bottoms sit 0.01 and 0.07 above the model's root; the model is
            // lifted 0.012 clear of the ground.
            Assert.Equal(-0.028f, model.position.y, 3);
        }

        [Fact]
        public void TheCannonShellsAGroupOnScheduleWithDamageFallingOffFromTheCentre()
        {
            Game.NewScene();
            // Damage 450, radius 6, edge damage 60 and reload 3 s, in the order the settings take
            // them.
            SkyfallArtillerySettings.Set(450f, 6f, 60f, 3f);
            Game.Cannon();
            Unit[] enemies =
            {
                Game.Spawn("Blue A", Team.Blue, 0f, 100f),
                Game.Spawn("Blue B", Team.Blue, 1.5f, 100.5f),
                Game.Spawn("Blue C", Team.Blue, -1f, 102f),
                Game.Spawn("Blue D", Team.Blue, 30f, 100f)
            };
            EngineHost.Run(1.3f);
            int mark = Game.Log.Count;
            Game.Battle();
            float start = Time.time;

            Assert.True(Game.RunUntil(() => Game.Times(mark, "Impact:").Count > 0, 5f));
            // Recovers the impact point from the parent of the first particle system in the scene,
            // lowered by 0.22.
            Vector3 impact = UnityEngine.Object.FindObjectsOfType<ParticleSystem>()[0].transform.parent.position - Vector3.up * 0.22f;
            // At least one explosion with zero damage must exist, so the blast effect adds nothing
            // to the falloff checked below.
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<Explosion>(), effect => effect.damage == 0f);
            EngineHost.Run(0.2f);
            float[] expected = enemies.Select(unit =>
            {
                Vector3 offset = unit.data.mainRig.transform.position - impact;
                offset.y = 0f;
                // Horizontal distance only, falling linearly from 450 at the centre to 60 at the 6
                // m edge and 0 beyond it. For a hit on A at (0, 100), B is 1.58 away and expects
                // 450 - 390 * 0.264, about 347; C is 2.24 away and expects about 305; D, 30 away,
                // expects 0.
                return offset.magnitude > 6f ? 0f : Mathf.Lerp(450f, 60f, offset.magnitude / 6f);
            }).ToArray();
            // Damage is read as 1000 minus the health left, so the spawned units must start at
            // 1000.
            float[] dealt = enemies.Select(unit => 1000f - unit.data.health).ToArray();
            for (int index = 0; index < enemies.Length; index++)
                Assert.InRange(dealt[index] - expected[index], -0.05f, 0.05f);
            // It landed on one of the group: the nearest unit took close to full damage.
            Assert.True(dealt.Max() > 420f);
            // A, B and C lie within 2.3 of one another and all take more than the edge damage; D,
            // 30 m off, takes none.
            Assert.Equal(3, dealt.Count(damage => damage > 60f));

            Assert.True(Game.RunUntil(() => Game.Times(mark, "AUTHORIZED").Count >= 2, 3f));
            float[] shots = Game.Times(mark, "AUTHORIZED").ToArray();
            // The first shot comes 1 to 1.05 s after the battle starts; the second follows the 3 s
            // reload within 0.02 s.
            Assert.InRange(shots[0] - start, 1f, 1.05f);
            Assert.InRange(shots[1] - shots[0], 2.98f, 3.02f);
        }

        [Fact]
        public void TheSettingsWindowOpensWithAltNAndWritesTheConfigFile()
        {
            Game.NewScene();
            // Nothing is drawn until the window is opened, and N alone must not open it.
            Assert.Empty(EngineHost.LastDraw);
            EngineHost.PressKeys(KeyCode.N);
            EngineHost.Frame();
            Assert.Empty(EngineHost.LastDraw);
            EngineHost.PressKeys(KeyCode.LeftAlt, KeyCode.N);
            EngineHost.Frame();
            Assert.Contains("label: SKYFALL ARTILLERY", EngineHost.LastDraw);

            // The fourth slider is the reload time, snapped to its 0.5 s step.
            EngineHost.MoveSlider(4, 12.3f);
            EngineHost.Frame();
            // 12.3 is nearest to 12.5 on the 0.5 grid, and the slider writes the file at once.
            Assert.Contains("ReloadTime = 12.5", File.ReadAllText(Game.ConfigFile));
            EngineHost.ClickButton("Reset to Defaults");
            EngineHost.Frame();
            // 7.5 is the default reload time.
            Assert.Contains("ReloadTime = 7.5", File.ReadAllText(Game.ConfigFile));

            EngineHost.ClickButton("Hide");
            EngineHost.Frame();
            EngineHost.Frame();
            Assert.Empty(EngineHost.LastDraw);
            // Either Alt key opens the window.
            EngineHost.PressKeys(KeyCode.RightAlt, KeyCode.N);
            EngineHost.Frame();
            Assert.NotEmpty(EngineHost.LastDraw);
            // Alt+N again closes it, just as Hide does.
            EngineHost.PressKeys(KeyCode.LeftAlt, KeyCode.N);
            EngineHost.Frame();
            EngineHost.Frame();
            Assert.Empty(EngineHost.LastDraw);
        }
    }
}
