/*
 * Chooses enemy ground units as targets for artillery cannons, points the game's own aiming at
 * them, and fires scheduled indirect shells in place of the units' native weapons. Each cannon's
 * Update checks SkyfallBattleGate, whose epoch changes whenever the battle state flips; a change
 * resets that cannon's selection, hit memory and fire time. Target choice runs through
 * SkyfallArtilleryGroundTargets: filter enemy ground units in range, prefer ones not yet hit, skip
 * ones another cannon holds, then prefer clustered groups. Cannons share a static roster cache, a
 * registry of enabled cannons for reservations, and per-unit earliest-shot times.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Landfall.TABS;
using Landfall.TABS.GameState;
using UnityEngine;

namespace VallaTec
{
    /// <summary>
    /// Ground-target selection for the heavy howitzers.  Targets are found
    /// through the game's Unit registry and assigned as the native
    /// targetMainRig.
    /// </summary>
    internal static class SkyfallArtilleryGroundTargets
    {
        /// <summary>
        /// Shared by every caller and refreshed at most every 0.35 s, so entries can be destroyed
        /// units between refreshes; callers filter them through the null checks in IsGroundEnemy.
        /// </summary>
        private static Unit[] cachedUnits;
        private static float nextRosterRefresh;

        /// <summary>
        /// Rescans the scene only when the cache is empty or expired. Example: a scan at t=10.0
        /// sets the next refresh to 10.35, so calls at 10.2 return the same array.
        /// </summary>
        internal static Unit[] Units()
        {
            if (cachedUnits == null || Time.time >= nextRosterRefresh)
            {
                cachedUnits = UnityEngine.Object.FindObjectsOfType<Unit>();
                nextRosterRefresh = Time.time + 0.35f;
            }
            return cachedUnits;
        }

        /// <summary>
        /// Returns true when the blueprint name contains any listed word, ignoring case, or when
        /// the unit or any child carries one of the listed behaviour types. A missing blueprint or
        /// name is treated as empty text, so only the component check applies.
        /// </summary>
        internal static bool IsAircraft(Unit candidate)
        {
            if (candidate == null)
            {
                return false;
            }

            string name = "";
            if (candidate.unitBlueprint != null && candidate.unitBlueprint.Entity != null)
            {
                name = candidate.unitBlueprint.Entity.Name ?? "";
            }

            if (name.IndexOf("Fighter", StringComparison.OrdinalIgnoreCase) >= 0 ||
                name.IndexOf("Bomber", StringComparison.OrdinalIgnoreCase) >= 0 ||
                name.IndexOf("Aircraft", StringComparison.OrdinalIgnoreCase) >= 0 ||
                name.IndexOf("Airplane", StringComparison.OrdinalIgnoreCase) >= 0 ||
                name.IndexOf("Plane", StringComparison.OrdinalIgnoreCase) >= 0 ||
                name.IndexOf("Spitfire", StringComparison.OrdinalIgnoreCase) >= 0 ||
                name.IndexOf("Bf 109", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }

            // The true argument includes inactive children, so an aircraft behaviour on a disabled
            // child still marks the unit.
            MonoBehaviour[] behaviours = candidate.GetComponentsInChildren<MonoBehaviour>(true);
            for (int index = 0; index < behaviours.Length; index++)
            {
                MonoBehaviour behaviour = behaviours[index];
                if (behaviour == null)
                {
                    continue;
                }

                string typeName = behaviour.GetType().Name;
                if (typeName == "SkyfallFighterAI" ||
                    typeName == "SkyfallAircraftAI" ||
                    typeName == "SkyfallDiveBomberAI")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Prefers the main rigidbody's transform and falls back to the unit's own transform.
        /// Returns null when the unit or its data is missing, so callers skip such units.
        /// </summary>
        internal static Transform AimTransform(Unit candidate)
        {
            if (candidate == null || candidate.data == null)
            {
                return null;
            }
            return candidate.data.mainRig != null
                ? candidate.data.mainRig.transform
                : candidate.transform;
        }

        /// <summary>
        /// A unit counts as airborne only when its aim point is more than 17 units above the origin
        /// and no non-trigger collider lies within 13 units below it. Example: origin y=0, aim
        /// y=20; the ray starts at 20.5 and reaches 7.5, so ground at 0 is not hit and the unit is
        /// excluded. At aim y=17 exactly the height test fails and the unit stays a ground target.
        /// </summary>
        internal static bool IsHighAndUnsupported(Unit candidate, Vector3 origin)
        {
            Transform aim = AimTransform(candidate);
            if (aim == null || aim.position.y <= origin.y + 17f)
            {
                return false;
            }

            RaycastHit hit;
            return !Physics.Raycast(
                aim.position + Vector3.up * 0.5f,
                Vector3.down,
                out hit,
                13f,
                Physics.DefaultRaycastLayers,
                QueryTriggerInteraction.Ignore);
        }

        /// <summary>
        /// Combined filter used for both new picks and keeping a selection: alive, active in the
        /// hierarchy, on another team, not the shooter, not an aircraft and not high above the
        /// origin without support below.
        /// </summary>
        internal static bool IsGroundEnemy(Unit shooter, Unit candidate, Vector3 origin)
        {
            if (shooter == null || candidate == null || candidate == shooter ||
                shooter.data == null || candidate.data == null || candidate.data.Dead ||
                !candidate.gameObject.activeInHierarchy || shooter.Team == candidate.Team ||
                IsAircraft(candidate))
            {
                return false;
            }
            return !IsHighAndUnsupported(candidate, origin);
        }

        internal static Unit ClosestGroundEnemy(Unit shooter, Vector3 origin, float range)
        {
            if (shooter == null || shooter.data == null || shooter.data.Dead)
            {
                return null;
            }

            Unit[] units = Units();
            Unit best = null;
            // The best distance starts at range squared, so only units strictly inside range can
            // win, and a later unit at an equal distance does not replace an earlier one.
            float bestSqr = range * range;
            for (int index = 0; index < units.Length; index++)
            {
                Unit candidate = units[index];
                if (!IsGroundEnemy(shooter, candidate, origin))
                {
                    continue;
                }

                Transform aim = AimTransform(candidate);
                if (aim == null)
                {
                    continue;
                }

                float distance = (aim.position - origin).sqrMagnitude;
                if (distance < bestSqr)
                {
                    best = candidate;
                    bestSqr = distance;
                }
            }
            return best;
        }

        /// <summary>
        /// Narrows candidates in stages: ground enemies strictly inside range, then those not in
        /// hitUnits, then those no other cannon holds, then those with at least two other fresh
        /// units nearby. It picks randomly from the last non-empty stage. hitUnits is the caller's
        /// own set and may be cleared here.
        /// </summary>
        internal static Unit ChooseGameTarget(
            SkyfallArtilleryGroundTargetAI requester,
            Unit shooter,
            Vector3 origin,
            float range,
            HashSet<Unit> hitUnits,
            out bool recycled)
        {
            recycled = false;
            if (shooter == null || shooter.data == null || shooter.data.Dead)
            {
                return null;
            }

            Unit[] units = Units();
            List<Unit> eligible = new List<Unit>();
            List<Unit> fresh = new List<Unit>();
            // Compared with >=, so a unit at exactly the range is never newly chosen here.
            float eligibleRange = range * range;
            for (int index = 0; index < units.Length; index++)
            {
                Unit candidate = units[index];
                if (!IsGroundEnemy(shooter, candidate, origin))
                {
                    continue;
                }

                Transform aim = AimTransform(candidate);
                if (aim == null || (aim.position - origin).sqrMagnitude >= eligibleRange)
                {
                    continue;
                }

                eligible.Add(candidate);
                if (!hitUnits.Contains(candidate))
                {
                    fresh.Add(candidate);
                }
            }

            if (eligible.Count == 0)
            {
                return null;
            }

            // Once every eligible unit has been hit, the hit memory is cleared in the caller's set
            // and the full eligible list starts a new cycle; recycled tells the caller this
            // happened.
            if (fresh.Count == 0)
            {
                hitUnits.Clear();
                recycled = true;
                fresh = eligible;
            }

            List<Unit> unreserved = new List<Unit>();
            for (int index = 0; index < fresh.Count; index++)
            {
                Unit candidate = fresh[index];
                if (!SkyfallArtilleryGroundTargetAI.SelectedByAnother(requester, candidate))
                {
                    unreserved.Add(candidate);
                }
            }

            // Returns null when every candidate is held by another cannon. recycled can still be
            // true here, and hitUnits has already been cleared.
            if (unreserved.Count == 0)
            {
                return null;
            }

            // Each unreserved unit is counted against all fresh units, including reserved ones and
            // itself at distance zero. Example: with Radius 10, clusterSqr is 100; a unit with two
            // fresh neighbours within 10 reaches count 3 and is kept.
            List<Unit> clusters = new List<Unit>();
            float clusterSqr = SkyfallArtillerySettings.Radius * SkyfallArtillerySettings.Radius;
            for (int index = 0; index < unreserved.Count; index++)
            {
                Unit candidate = unreserved[index];
                Transform candidateAim = AimTransform(candidate);
                if (candidateAim == null)
                {
                    continue;
                }

                int count = 0;
                for (int other = 0; other < fresh.Count; other++)
                {
                    Transform otherAim = AimTransform(fresh[other]);
                    if (otherAim == null)
                    {
                        continue;
                    }
                    // The && means count only rises for units within the radius; the loop stops as
                    // soon as three are found.
                    if ((otherAim.position - candidateAim.position).sqrMagnitude <= clusterSqr && ++count >= 3)
                    {
                        break;
                    }
                }

                if (count >= 3)
                {
                    clusters.Add(candidate);
                }
            }

            // Random.Range with integer bounds excludes the upper bound, so the index always falls
            // inside the pool.
            List<Unit> pool = clusters.Count > 0 ? clusters : unreserved;
            return pool[UnityEngine.Random.Range(0, pool.Count)];
        }

        /// <summary>
        /// Gives TABS a native, aimable target.
        /// </summary>
        internal static void SetNativeTarget(Unit shooter, Unit target)
        {
            if (shooter == null || shooter.data == null)
            {
                return;
            }

            // Walks the data type and each base type in turn. DeclaredOnly restricts each lookup
            // to that one level, and a field is tried before a property of the same name. The
            // first match ends the walk. A null target clears the member. Otherwise the member
            // gets the rigidbody or its transform, whichever its type accepts; if neither fits, it
            // is left unchanged. Any reflection exception is swallowed, leaving the aim as it was.
            object data = shooter.data;
            Rigidbody targetRig = target != null && target.data != null ? target.data.mainRig : null;
            Type type = data.GetType();
            try
            {
                while (type != null)
                {
                    FieldInfo field = type.GetField(
                        "targetMainRig",
                        BindingFlags.Instance | BindingFlags.Public |
                        BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                    if (field != null)
                    {
                        if (targetRig == null)
                        {
                            field.SetValue(data, null);
                        }
                        else if (field.FieldType.IsInstanceOfType(targetRig))
                        {
                            field.SetValue(data, targetRig);
                        }
                        else if (field.FieldType.IsInstanceOfType(targetRig.transform))
                        {
                            field.SetValue(data, targetRig.transform);
                        }
                        return;
                    }

                    PropertyInfo property = type.GetProperty(
                        "targetMainRig",
                        BindingFlags.Instance | BindingFlags.Public |
                        BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                    if (property != null && property.CanWrite)
                    {
                        if (targetRig == null)
                        {
                            property.SetValue(data, null, null);
                        }
                        else if (property.PropertyType.IsInstanceOfType(targetRig))
                        {
                            property.SetValue(data, targetRig, null);
                        }
                        else if (property.PropertyType.IsInstanceOfType(targetRig.transform))
                        {
                            property.SetValue(data, targetRig.transform, null);
                        }
                        return;
                    }

                    type = type.BaseType;
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>Battle identity and start/reset authority for artillery.</summary>
    internal static class SkyfallBattleGate
    {
        /// <summary>
        /// Holds the state seen on the last Active call, so only real transitions advance the
        /// epoch.
        /// </summary>
        private static bool previousActive;
        /// <summary>
        /// Rises on every transition, both into and out of battle. Example: starting outside
        /// battle, a battle start gives 1, its end 2, and the next start 3. It only advances when
        /// Active is called.
        /// </summary>
        private static int epoch;

        internal static int Epoch { get { return epoch; } }

        /// <summary>
        /// Reads the game state from the service locator. A missing manager or any exception counts
        /// as not in battle.
        /// </summary>
        internal static bool Active()
        {
            bool active = false;
            try
            {
                GameStateManager manager = ServiceLocator.GetService<GameStateManager>();
                active = manager != null && manager.GameState == GameState.BattleState;
            }
            catch (Exception)
            {
                active = false;
            }

            if (active != previousActive)
            {
                previousActive = active;
                epoch += 1;
            }
            return active;
        }
    }

    /// <summary>Per-cannon reservation, assignment, and indirect-fire driver.</summary>
    public class SkyfallArtilleryGroundTargetAI : MonoBehaviour
    {
        /// <summary>
        /// Shell spawned by FireIndirectRound; when null, firing is skipped with a one-time warning
        /// per cannon.
        /// </summary>
        internal static GameObject ProjectilePrefab;
        private const float MaxRange = 420f;

        /// <summary>
        /// Enabled cannons, added in OnEnable and removed in OnDisable or OnDestroy;
        /// SelectedByAnother scans it to find reservations.
        /// </summary>
        private static readonly HashSet<SkyfallArtilleryGroundTargetAI> ActiveCannons =
            new HashSet<SkyfallArtilleryGroundTargetAI>();
        /// <summary>
        /// Earliest next shot per shooter instance ID, shared statically. It is written after each
        /// spawn and removed on reset.
        /// </summary>
        private static readonly Dictionary<int, float> NextAuthorizedShot =
            new Dictionary<int, float>();

        /// <summary>
        /// Enemies damaged by this cannon's shells in the current epoch. Selection passes over them
        /// until all eligible units have been hit.
        /// </summary>
        private readonly HashSet<Unit> hitUnits = new HashSet<Unit>();
        /// <summary>
        /// Each weapon handler's enabled state as first seen, written back by RestoreNativeFiring.
        /// </summary>
        private readonly Dictionary<WeaponHandler, bool> originalHandlerStates =
            new Dictionary<WeaponHandler, bool>();

        private Unit shooter;
        private Unit selected;
        /// <summary>
        /// -1 means no battle schedule is running; otherwise the gate epoch this cannon's state
        /// belongs to.
        /// </summary>
        private int activeEpoch = -1;
        /// <summary>
        /// Set by an impact so the next search picks again even if the current selection is still
        /// valid.
        /// </summary>
        private bool reconsiderAfterImpact;
        private float nextSearch;
        private float nextFire;
        private bool warnedNoProjectile;

        /// <summary>
        /// Another cannon's selection counts as a reservation only if that cannon is enabled,
        /// belongs to the current epoch and has a living shooter. The unit must also still be valid
        /// from that cannon's own position and range.
        /// </summary>
        internal static bool SelectedByAnother(SkyfallArtilleryGroundTargetAI requester, Unit candidate)
        {
            if (candidate == null)
            {
                return false;
            }

            foreach (SkyfallArtilleryGroundTargetAI other in ActiveCannons)
            {
                if (other == null || other == requester || !other.isActiveAndEnabled ||
                    other.activeEpoch != SkyfallBattleGate.Epoch || other.selected != candidate ||
                    other.shooter == null || other.shooter.data == null || other.shooter.data.Dead)
                {
                    continue;
                }

                if (other.ValidSelection(candidate))
                {
                    return true;
                }
            }
            return false;
        }

        private void OnEnable()
        {
            ActiveCannons.Add(this);
        }

        /// <summary>
        /// Ignores reports whose epoch differs from this cannon's, such as shells fired before a
        /// reset, and reports arriving outside battle. Only units on another team are recorded.
        /// </summary>
        internal void RegisterImpact(List<Unit> damaged, int epoch)
        {
            if (epoch != activeEpoch || !SkyfallBattleGate.Active())
            {
                return;
            }

            for (int index = 0; index < damaged.Count; index++)
            {
                Unit unit = damaged[index];
                if (unit != null && shooter != null && unit.Team != shooter.Team)
                {
                    hitUnits.Add(unit);
                }
            }

            // Dropping a selection that was just hit and zeroing nextSearch makes the next Update
            // search at once.
            if (selected != null && hitUnits.Contains(selected))
            {
                selected = null;
                nextSearch = 0f;
            }
            reconsiderAfterImpact = true;
        }

        /// <summary>
        /// nextFire stays infinite until Update adopts a battle epoch, so nothing fires before
        /// that. Native weapons are disabled from the start.
        /// </summary>
        private void Awake()
        {
            shooter = GetComponent<Unit>();
            nextFire = float.PositiveInfinity;
            SuppressNativeFiring();
        }

        private void Update()
        {
            if (shooter == null || shooter.data == null || shooter.data.Dead)
            {
                // The activeEpoch check makes a dead shooter reset only once, not every frame.
                if (activeEpoch != -1)
                {
                    ResetBattleSchedule();
                }
                return;
            }

            // Runs every frame so handlers that were added or re-enabled later are switched off
            // again.
            SuppressNativeFiring();
            if (!SkyfallBattleGate.Active())
            {
                ResetBattleSchedule();
                return;
            }

            // A new epoch means a new battle or a restart. State is cleared and the first shot
            // waits at least one second.
            if (activeEpoch != SkyfallBattleGate.Epoch)
            {
                ResetBattleSchedule();
                activeEpoch = SkyfallBattleGate.Epoch;
                nextFire = Time.time + 1f;
            }

            // A search is due when its timer has elapsed or the current selection has become
            // invalid. A null selection is invalid because IsGroundEnemy rejects null.
            bool needsSearch = Time.time >= nextSearch || (selected != null && !ValidSelection(selected));
            // Even when due, a valid selection is kept unless an impact asked for reconsideration.
            // The timer still advances 0.18 s in that case.
            if (needsSearch && (reconsiderAfterImpact || !ValidSelection(selected)))
            {
                Unit previous = selected;
                bool recycled;
                selected = SkyfallArtilleryGroundTargets.ChooseGameTarget(
                    this,
                    shooter,
                    transform.position,
                    MaxRange,
                    hitUnits,
                    out recycled);
                reconsiderAfterImpact = false;
                if (selected != null && selected != previous)
                {
                    Debug.Log("[SkyfallArtillery0700] TABS selection: cannon=" +
                        shooter.GetInstanceID() + " unit=" + selected.GetInstanceID());
                }
                if (recycled)
                {
                    Debug.Log("[SkyfallArtillery0700] All eligible targets previously hit; starting new selection cycle.");
                }
            }
            if (needsSearch)
            {
                nextSearch = Time.time + 0.18f;
            }

            // The native assignment lets TABS aim the howitzer at the selection.
            SkyfallArtilleryGroundTargets.SetNativeTarget(shooter, selected);
            if (selected != null && Time.time >= nextFire)
            {
                FireIndirectRound();
            }
        }

        /// <summary>
        /// The shared shot entry is removed only if a schedule was running. Clearing hitUnits and
        /// setting nextFire to infinity means nothing carries into the next battle.
        /// </summary>
        private void ResetBattleSchedule()
        {
            if (shooter != null && activeEpoch != -1)
            {
                NextAuthorizedShot.Remove(shooter.GetInstanceID());
            }
            activeEpoch = -1;
            selected = null;
            hitUnits.Clear();
            reconsiderAfterImpact = false;
            nextSearch = 0f;
            nextFire = float.PositiveInfinity;
        }

        /// <summary>
        /// Uses this cannon's position, so the same unit can be valid for one cannon and out of
        /// range for another.
        /// </summary>
        private bool ValidSelection(Unit unit)
        {
            if (!SkyfallArtilleryGroundTargets.IsGroundEnemy(shooter, unit, transform.position))
            {
                return false;
            }

            Transform aim = SkyfallArtilleryGroundTargets.AimTransform(unit);
            // The MaxRange limit is inclusive.
            return aim != null && (aim.position - transform.position).sqrMagnitude <= MaxRange * MaxRange;
        }

        private void FireIndirectRound()
        {
            // Rechecks the gate and the epoch here, since the battle may have changed since Update
            // started this frame.
            if (!SkyfallBattleGate.Active() || activeEpoch != SkyfallBattleGate.Epoch)
            {
                return;
            }

            if (!ValidSelection(selected))
            {
                return;
            }

            int instanceId = shooter.GetInstanceID();
            float earliest;
            // When the shared time is still ahead, nextFire is only pushed later to that time.
            // Example: nextFire 5 and earliest 8 give 8.
            if (NextAuthorizedShot.TryGetValue(instanceId, out earliest))
            {
                if (Time.time < earliest)
                {
                    nextFire = Mathf.Max(nextFire, earliest);
                    return;
                }
            }

            // Returns without changing nextFire, so the check repeats each frame while only one
            // warning is logged.
            if (ProjectilePrefab == null)
            {
                if (!warnedNoProjectile)
                {
                    warnedNoProjectile = true;
                    Debug.LogWarning("[SkyfallArtillery066] Indirect projectile prefab missing; no shell spawned.");
                }
                return;
            }

            // Flattens the cannon's forward direction onto the ground plane. If it points almost
            // straight up or down, the flattened vector is near zero and world forward is used so
            // LookRotation gets a usable direction.
            Vector3 launchDirection = transform.forward;
            launchDirection.y = 0f;
            if (launchDirection.sqrMagnitude < 0.001f)
            {
                launchDirection = Vector3.forward;
            }
            launchDirection.Normalize();
            Vector3 launchPosition = transform.position + Vector3.up * 1.6f + launchDirection * 2.25f;
            Quaternion rotation = Quaternion.LookRotation(launchDirection, Vector3.up);

            try
            {
                GameObject shell = Instantiate(ProjectilePrefab, launchPosition, rotation);
                if (shell == null)
                {
                    return;
                }

                // Looks on the root first, then in children including inactive ones. A shell
                // without the arc component is destroyed rather than left uncontrolled.
                SkyfallTankArc arc = shell.GetComponent<SkyfallTankArc>();
                if (arc == null)
                {
                    arc = shell.GetComponentInChildren<SkyfallTankArc>(true);
                }
                if (arc == null)
                {
                    Debug.LogWarning("[SkyfallArtillery066] Spawned shell missing SkyfallTankArc; discarded.");
                    Destroy(shell);
                    return;
                }

                // Configured before activation, so the arc has its shooter and target before it
                // first runs.
                arc.ConfigureShot(shooter, selected);
                if (!shell.activeSelf)
                {
                    shell.SetActive(true);
                }

                // The reload time is stored both locally and in the shared table, keyed by the
                // shooter unit.
                nextFire = Time.time + SkyfallArtillerySettings.ReloadTime;
                NextAuthorizedShot[instanceId] = nextFire;
                Debug.Log("[SkyfallArtillery067] AUTHORIZED single indirect shot at ground target " +
                    selected.name + " (clear line of sight not required).");
            }
            catch (Exception exception)
            {
                Debug.LogError("[SkyfallArtillery066] Failed to spawn indirect round: " + exception);
                // A failed spawn waits two seconds before the next attempt and does not update the
                // shared table.
                nextFire = Time.time + 2f;
            }
        }

        /// <summary>
        /// Records each handler's state only the first time it is seen, so later passes don't
        /// overwrite the state before suppression. Inactive children are included.
        /// </summary>
        private void SuppressNativeFiring()
        {
            WeaponHandler[] handlers = GetComponentsInChildren<WeaponHandler>(true);
            for (int index = 0; index < handlers.Length; index++)
            {
                WeaponHandler handler = handlers[index];
                if (handler == null)
                {
                    continue;
                }

                if (!originalHandlerStates.ContainsKey(handler))
                {
                    originalHandlerStates.Add(handler, handler.enabled);
                }
                if (handler.enabled)
                {
                    handler.enabled = false;
                }
            }
        }

        /// <summary>
        /// Clearing the map afterward lets the next suppression record fresh states.
        /// </summary>
        private void RestoreNativeFiring()
        {
            foreach (KeyValuePair<WeaponHandler, bool> item in originalHandlerStates)
            {
                if (item.Key != null)
                {
                    item.Key.enabled = item.Value;
                }
            }
            originalHandlerStates.Clear();
        }

        /// <summary>
        /// Unregisters from reservations, drops the shared shot entry and re-enables native weapons
        /// as they were. Running this again in OnDestroy has no further effect.
        /// </summary>
        private void OnDisable()
        {
            ActiveCannons.Remove(this);
            ResetBattleSchedule();
            RestoreNativeFiring();
        }

        private void OnDestroy()
        {
            ActiveCannons.Remove(this);
            ResetBattleSchedule();
            RestoreNativeFiring();
        }
    }
}
