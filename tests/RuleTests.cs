/*
 * Checks the rules under the firing jobs. Most tests call SkyfallArtillerySettings and
 * SkyfallArtilleryGroundTargets directly on scenes built with Game; the last two test rules on
 * rounds and on leaving a battle across whole battles. ChooseGameTarget is given a set of units
 * already hit, which it may empty, and its recycled output reports whether it did.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Landfall.TABS;
using UnityEngine;
using VallaTec;
using Xunit;

namespace SkyfallArtillery.Tests
{
    // The rules the jobs rest on, one test a group of related cases.
    public class RuleTests
    {
        [Fact]
        public void SettingsAreClampedAndEdgeDamageNeverExceedsDamage()
        {
            Game.NewScene();
            // The run loaded a file holding Damage -50, Radius 100, EdgeDamage 9000 and ReloadTime 0.2.
            Assert.Contains(Game.LoadLog, line => line.Contains("Settings loaded: damage=0 radius=30 edge=0 native radius=6 reload=1"));

            SkyfallArtillerySettings.Set(300f, 6f, 250f, 7.5f);
            // Lowering damage to 100 while edge damage asks for 250 must pull edge damage down to
            // 100, and that value must be saved.
            SkyfallArtillerySettings.Set(100f, 6f, 250f, 7.5f);
            Assert.Equal(100f, SkyfallArtillerySettings.EdgeDamage);
            Assert.Contains("EdgeDamage = 100", File.ReadAllText(Game.ConfigFile));
        }

        [Fact]
        public void GroundEnemiesExcludeFriendsTheDeadAircraftAndUnsupportedHighUnits()
        {
            Game.NewScene();
            Unit cannon = Game.Cannon();
            Vector3 origin = cannon.transform.position;
            Unit dead = Game.Spawn("Fallen", Team.Blue, 0f, 60f);
            // 5000 damage kills it before the checks.
            dead.data.healthHandler.TakeDamage(5000f, Vector3.zero, null, default(DamageType));
            // A unit 25 up counts only with ground under it, here a platform whose top is at 20.
            Game.Box(new Vector3(20f, 19.5f, 40f), new Vector3(4f, 1f, 4f));

            Assert.True(SkyfallArtilleryGroundTargets.IsGroundEnemy(cannon, Game.Spawn("Grunt", Team.Blue, 0f, 50f), origin));
            Assert.True(SkyfallArtilleryGroundTargets.IsGroundEnemy(cannon, Game.Spawn("Perched", Team.Blue, 20f, 40f, 25f), origin));
            Assert.False(SkyfallArtilleryGroundTargets.IsGroundEnemy(cannon, Game.Spawn("Friend", Team.Red, 5f, 50f), origin));
            Assert.False(SkyfallArtilleryGroundTargets.IsGroundEnemy(cannon, dead, origin));
            // Relies on the Light bomber being an aircraft, which must be excluded even on the
            // ground plane.
            Assert.False(SkyfallArtilleryGroundTargets.IsGroundEnemy(cannon, Game.Spawn("Light bomber", Team.Blue, 0f, 70f), origin));
            // Also 25 up, but at (0, 40), where no platform lies beneath it.
            Assert.False(SkyfallArtilleryGroundTargets.IsGroundEnemy(cannon, Game.Spawn("Jumper", Team.Blue, 0f, 40f, 25f), origin));
        }

        [Fact]
        public void TheClosestEnemyMustLieStrictlyInsideRange()
        {
            Game.NewScene();
            Unit cannon = Game.Cannon();
            Unit enemy = Game.Spawn("Grunt", Team.Blue, 0f, 100f);
            EngineHost.Run(0.4f);
            // The enemy's aim point is exactly 100 from this origin.
            Vector3 origin = new Vector3(0f, 1f, 0f);
            // The range bound is strict: at exactly 100 the enemy is out, and a range of 100.01
            // lets it in.
            Assert.Null(SkyfallArtilleryGroundTargets.ClosestGroundEnemy(cannon, origin, 100f));
            Assert.Equal(enemy, SkyfallArtilleryGroundTargets.ClosestGroundEnemy(cannon, origin, 100.01f));
        }

        [Fact]
        public void TargetChoicePrefersClustersAndRotatesThroughUnhitUnits()
        {
            Game.NewScene();
            Unit cannon = Game.Cannon();
            Unit[] cluster = { Game.Spawn("A", Team.Blue, 0f, 100f), Game.Spawn("B", Team.Blue, 2f, 100f), Game.Spawn("C", Team.Blue, 0f, 102f) };
            Unit lone = Game.Spawn("Lone", Team.Blue, 40f, 100f);
            EngineHost.Run(0.4f);
            bool recycled;
            // With no unit yet hit, thirty picks must all land in the three-unit cluster, never on
            // the lone unit 40 m away.
            for (int pick = 0; pick < 30; pick++)
                Assert.Contains(SkyfallArtilleryGroundTargets.ChooseGameTarget(null, cannon, Vector3.zero, 420f, new HashSet<Unit>(), out recycled), cluster);

            // Units already hit wait until every eligible unit has been hit once.
            HashSet<Unit> hit = new HashSet<Unit>(cluster);
            Assert.Equal(lone, SkyfallArtilleryGroundTargets.ChooseGameTarget(null, cannon, Vector3.zero, 420f, hit, out recycled));
            // recycled stays false while an unhit eligible unit remains.
            Assert.False(recycled);
            hit.Add(lone);
            // Once all four have been hit, the choice empties the set, reports recycled and still
            // returns a unit.
            Assert.NotNull(SkyfallArtilleryGroundTargets.ChooseGameTarget(null, cannon, Vector3.zero, 420f, hit, out recycled));
            Assert.True(recycled);
            Assert.Empty(hit);
        }

        [Fact]
        public void ATargetHeldByAnotherCannonIsLeftToIt()
        {
            Game.NewScene();
            Unit cannon = Game.Cannon();
            Unit spotter = Game.Spawn("Spotter", Team.Red, 10f, 0f);
            Unit[] enemies = { Game.Spawn("North", Team.Blue, 0f, 100f), Game.Spawn("East", Team.Blue, 100f, 0f) };
            EngineHost.Run(1.3f);
            Game.Battle();
            EngineHost.Run(0.5f);
            // Whichever enemy the cannon is aiming at after 0.5 s of battle.
            Unit held = enemies.Single(enemy => cannon.data.targetMainRig == enemy.data.mainRig);
            bool recycled;
            // A second Red unit picking with an empty hit set must never choose that held enemy.
            for (int pick = 0; pick < 10; pick++)
                Assert.NotEqual(held, SkyfallArtilleryGroundTargets.ChooseGameTarget(null, spotter, Vector3.zero, 420f, new HashSet<Unit>(), out recycled));
        }

        [Fact]
        public void ARoundThatWasNotAuthorisedForThisBattleIsDestroyed()
        {
            Game.NewScene();
            Unit cannon = Game.Cannon();
            Unit friend = Game.Spawn("Friend", Team.Red, 0f, 50f);
            Game.Battle();
            EngineHost.Frame();
            int mark = Game.Log.Count;
            // Made straight from the prefab with no ConfigureShot call, so it was never authorised
            // for this battle.
            GameObject unassigned = Object.Instantiate(SkyfallArtilleryGroundTargetAI.ProjectilePrefab, Vector3.up, Quaternion.identity);
            unassigned.SetActive(true);
            GameObject friendly = Object.Instantiate(SkyfallArtilleryGroundTargetAI.ProjectilePrefab, Vector3.up, Quaternion.identity);
            // Configured to fire at a unit on its own team.
            friendly.GetComponent<SkyfallTankArc>().ConfigureShot(cannon, friend);
            friendly.SetActive(true);
            EngineHost.Run(0.1f);
            Assert.True(unassigned == null);
            Assert.True(friendly == null);
            Assert.Single(Game.Times(mark, "Blocked UNAUTHORIZED"));
        }

        [Fact]
        public void LeavingTheBattleDropsItsShellsAndResetsTheCannon()
        {
            Game.NewScene();
            Unit cannon = Game.Cannon();
            Game.Spawn("Grunt", Team.Blue, 0f, 100f);
            EngineHost.Run(1.3f);
            int mark = Game.Log.Count;
            Game.Battle();
            Assert.True(Game.RunUntil(() => Game.Times(mark, "launch:").Count > 0, 2f));
            // While the shell is in flight, the unit's WeaponHandler is turned off.
            Assert.False(cannon.GetComponent<WeaponHandler>().enabled);

            // Returning to placement must remove every flying shell within one frame.
            Game.State.GameState = Landfall.TABS.GameState.GameState.PlacementState;
            EngineHost.Frame();
            Assert.Empty(Object.FindObjectsOfType<SkyfallTankArc>());
            // A new battle fires after its own first second, not after the old reload.
            Game.Battle();
            float start = Time.time;
            // The count must exceed one because the first AUTHORIZED line after the mark belongs
            // to the abandoned battle.
            Assert.True(Game.RunUntil(() => Game.Times(mark, "AUTHORIZED").Count > 1, 2f));
            Assert.InRange(Game.Times(mark, "AUTHORIZED")[1] - start, 1f, 1.05f);
            // The dropped shell never landed, and the new battle's shell has not landed yet
            // either.
            Assert.Empty(Game.Times(mark, "Impact:"));

            // Disabling the AI hands firing back, so the WeaponHandler must be re-enabled.
            cannon.GetComponent<SkyfallArtilleryGroundTargetAI>().enabled = false;
            Assert.True(cannon.GetComponent<WeaponHandler>().enabled);
        }
    }
}
