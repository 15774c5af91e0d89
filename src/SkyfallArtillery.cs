/*
 * Flies an artillery round along a scripted parabolic arc from where it spawns to a ground enemy,
 * deals falloff damage where it lands, and plays a cosmetic burst. SkyfallTankArc gets its shooter
 * and target from ConfigureShot. OnEnable switches off the prefab's own colliders, movers, trails
 * and physics, and BeginFlight then checks the shot against SkyfallBattleGate's epoch and the
 * ground-target helpers and fixes a landing point and a flight time. FixedUpdate moves the round
 * each physics step and sweeps for world surfaces. Detonate damages units, reports them to the
 * shooter's controller, spawns a damage-free explosion prefab and calls SkyfallImpactVisual, which
 * builds short-lived particle systems from one cached material.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Landfall.TABS;

namespace VallaTec
{
    /// <summary>
    /// Takes over the motion and damage of the artillery prefab it sits on; the prefab's own
    /// movement and collision stay disabled while this component runs.
    /// </summary>
    public class SkyfallTankArc : MonoBehaviour
    {
        public GameObject ExplosionPrefab;
        /// <summary>
        /// Not read anywhere in this class; a round without a target is destroyed rather than sent
        /// this far.
        /// </summary>
        public float FallbackDistance = 140f;
        /// <summary>
        /// Search radius passed to ClosestGroundEnemy when the assigned or native target fails the
        /// ground-enemy check.
        /// </summary>
        public float MaxTargetSearch = 450f;
        /// <summary>
        /// Radius of the sphere swept along each step in FindHit.
        /// </summary>
        public float CollisionRadius = 0.16f;
        /// <summary>
        /// Seconds of flight before FindHit is consulted, so the round cannot detonate on surfaces
        /// right at the muzzle.
        /// </summary>
        public float ArmDelay = 0.15f;

        private Rigidbody body;
        /// <summary>
        /// The transform whose position follows the arc: the child Rigidbody's transform if there
        /// is one, else this transform.
        /// </summary>
        private Transform flightAnchor;
        private Transform targetRig;
        private Transform shooterRoot;
        private Unit assignedShooter;
        private Unit assignedTarget;
        private Vector3 startPoint;
        private Vector3 landingPoint;
        private float duration;
        private float elapsed;
        private bool launched;
        private bool exploded;
        /// <summary>
        /// Incremented on every OnEnable; BeginFlight compares its ticket against it so a coroutine
        /// left over from an earlier activation exits.
        /// </summary>
        private int generation;
        /// <summary>
        /// Battle epoch captured when the shot was configured; -1 if the gate was inactive then or
        /// ConfigureShot was never called. Every per-step check destroys the round when this no
        /// longer matches the gate.
        /// </summary>
        private int shotEpoch = -1;
        /// <summary>
        /// Shared buffer for downward ground rays; TryFindImpactGround falls back to RaycastAll
        /// when all 32 slots fill.
        /// </summary>
        private static readonly RaycastHit[] groundHits = new RaycastHit[32];
        /// <summary>
        /// Time before which the rejected-round warning stays quiet, shared by all instances to
        /// limit log spam to one line per 3 seconds.
        /// </summary>
        private static float nextRejectedRoundLog;

        public void ConfigureShot(Unit owner, Unit target)
        {
            // Capturing the epoch here ties the round to the current battle, so a round still in
            // flight after the battle changes is discarded.
            shotEpoch = SkyfallBattleGate.Active() ? SkyfallBattleGate.Epoch : -1;
            assignedShooter = owner;
            assignedTarget = target;
        }

        private void OnEnable()
        {
            // Resets all per-flight state so a reused (re-enabled) instance starts clean.
            generation += 1;
            launched = false;
            exploded = false;
            elapsed = 0f;
            targetRig = null;
            shooterRoot = null;
            body = null;
            flightAnchor = transform;

            // Colliders are disabled so the prefab's physical body cannot hit anything; impact is
            // detected only by the sweeps in FixedUpdate.
            foreach (var collider in GetComponentsInChildren<Collider>(true))
            {
                if (collider != null) collider.enabled = false;
            }

            foreach (var mover in GetComponentsInChildren<MoveTransform>(true))
            {
                if (mover != null) mover.enabled = false;
            }

            foreach (var trail in GetComponentsInChildren<RaycastTrail>(true))
            {
                if (trail != null) trail.enabled = false;
            }

            // Freezes the prefab's Rigidbody so physics does not move it while the scripted arc
            // drives the position.
            var existingBody = GetComponentInChildren<Rigidbody>();
            if (existingBody != null)
            {
                existingBody.velocity = Vector3.zero;
                existingBody.angularVelocity = Vector3.zero;
                existingBody.useGravity = false;
                existingBody.isKinematic = true;
            }

            StartCoroutine(BeginFlight(generation));
        }

        private IEnumerator BeginFlight(int ticket)
        {
            // Repeated in case something re-enabled the colliders between OnEnable and the
            // coroutine's first run.
            foreach (var collider in GetComponentsInChildren<Collider>(true))
            {
                if (collider != null) collider.enabled = false;
            }

            // Waiting two physics steps gives the spawning code time to call ConfigureShot after
            // instantiation (OnEnable runs inside Instantiate for an active prefab) before the
            // shot is validated.
            yield return new WaitForFixedUpdate();
            yield return new WaitForFixedUpdate();
            // A newer activation has bumped generation, or the object went inactive; this
            // coroutine is stale and must not launch anything.
            if (ticket != generation || !gameObject.activeInHierarchy) yield break;
            if (!SkyfallBattleGate.Active() || shotEpoch != SkyfallBattleGate.Epoch)
            {
                Destroy(gameObject);
                yield break;
            }
            // Rounds not configured with both units, or whose target is not a ground enemy from
            // the spawn position, are destroyed before they fly.
            if (assignedShooter == null || assignedTarget == null ||
                !SkyfallArtilleryGroundTargets.IsGroundEnemy(assignedShooter, assignedTarget, transform.position))
            {
                if (Time.time >= nextRejectedRoundLog)
                {
                    nextRejectedRoundLog = Time.time + 3f;
                    Debug.LogWarning("[SkyfallArtillery067] Blocked UNAUTHORIZED native/unassigned artillery projectile.");
                }
                Destroy(gameObject);
                yield break;
            }

            body = GetComponentInChildren<Rigidbody>();
            flightAnchor = body != null ? body.transform : transform;
            startPoint = flightAnchor.position;

            foreach (var mover in GetComponentsInChildren<MoveTransform>(true))
            {
                if (mover != null) mover.enabled = false;
            }

            if (body != null)
            {
                body.velocity = Vector3.zero;
                body.angularVelocity = Vector3.zero;
                body.useGravity = false;
                body.isKinematic = true;
            }

            // Builds a flat heading from the anchor, then the root, then world forward, skipping
            // any that are near vertical; AcquireTarget ignores this argument.
            Vector3 forward = flightAnchor.forward;
            forward.y = 0f;
            if (forward.sqrMagnitude < .001f) forward = transform.forward;
            forward.y = 0f;
            if (forward.sqrMagnitude < .001f) forward = Vector3.forward;
            forward.Normalize();
            AcquireTarget(forward);
            if (targetRig == null)
            {
                Destroy(gameObject);
                yield break;
            }
            Vector3 closeGround;
            // Snaps the landing point down to a world surface up to 24 units below the target rig;
            // if none is found the rig position is kept.
            if (TryFindImpactGround(landingPoint, 24f, out closeGround)) landingPoint = closeGround;
            Vector3 horizontal = landingPoint - startPoint;
            horizontal.y = 0f;
            float horizontalDistance = horizontal.magnitude;
            // Flight time grows with horizontal range and is clamped to 1.55-7 seconds: 160 units
            // gives 1.35 + 2 = 3.35 s, 0 units gives 1.35 raised to 1.55, and 600 units gives 8.85
            // capped at 7.
            duration = Mathf.Clamp(1.35f + horizontalDistance / 80f, 1.55f, 7f);
            // FixedUpdate does nothing until this flag is set, so the arc only starts once
            // startPoint, landingPoint and duration are valid.
            launched = true;
            Debug.Log("[Skyfall] v0.6 launch: range=" + horizontalDistance.ToString("F1") +
                      " flight=" + duration.ToString("F2") +
                      " target=" + (targetRig != null ? "enemy" : "forward fallback"));
        }

        /// <summary>
        /// Reads a public or non-public instance field by name, then a property of that name; any
        /// reflection failure, or a null source, yields null.
        /// </summary>
        private static object ReadMember(object source, string name)
        {
            if (source == null) return null;
            try
            {
                var type = source.GetType();
                var field = type.GetField(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                if (field != null) return field.GetValue(source);
                var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                if (property != null) return property.GetValue(source, null);
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Accepts either a Transform or any Component; the != null checks also reject destroyed
        /// Unity objects.
        /// </summary>
        private static Transform ToTransform(object value)
        {
            if (value is Transform transform && transform != null) return transform;
            if (value is Component component && component != null) return component.transform;
            return null;
        }

        /// <summary>
        /// Uses the unit's "data" member if present, otherwise the first component anywhere under
        /// the unit's root whose type is named DataHandler.
        /// </summary>
        private static object GetData(MonoBehaviour unit)
        {
            var data = ReadMember(unit, "data");
            if (data != null) return data;
            foreach (var behaviour in unit.transform.root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (behaviour != null && behaviour.GetType().Name == "DataHandler") return behaviour;
            }
            return null;
        }

        /// <summary>
        /// Checks the data object's Dead, then the unit's own dead member; anything that is not a
        /// boolean true counts as alive.
        /// </summary>
        private static bool IsDead(MonoBehaviour unit, object data)
        {
            object value = ReadMember(data, "Dead") ?? ReadMember(unit, "dead");
            return value is bool && (bool)value;
        }

        private void AcquireTarget(Vector3 forward)
        {
            // Prefer the shooter and target assigned through ConfigureShot; otherwise
            // fall back to the nearest artillery unit and its own ground target.
            if (assignedShooter != null && assignedShooter.data != null && !assignedShooter.data.Dead)
            {
                // Remembering the shooter's root lets IsWorldSurface ignore the shooter's own
                // colliders during sweeps.
                shooterRoot = assignedShooter.transform.root;
                var selected = assignedTarget;
                // If the assigned target stopped qualifying as a ground enemy, the closest
                // qualifying enemy within MaxTargetSearch is used instead; AimTransform may still
                // return null, which BeginFlight treats as no target.
                if (!SkyfallArtilleryGroundTargets.IsGroundEnemy(assignedShooter, selected, startPoint))
                {
                    selected = SkyfallArtilleryGroundTargets.ClosestGroundEnemy(assignedShooter, startPoint, MaxTargetSearch);
                }
                targetRig = SkyfallArtilleryGroundTargets.AimTransform(selected);
                if (targetRig != null) landingPoint = targetRig.position;
                return;
            }

            // Fallback path: scans all behaviours for live units named "Unit" within 20 units of
            // the start (400 is a squared distance) whose blueprint is the Skyfall cannon, keeping
            // the nearest.
            var behaviours = FindObjectsOfType<MonoBehaviour>();
            MonoBehaviour shooter = null;
            object shooterData = null;
            float nearest = 400f;
            foreach (var behaviour in behaviours)
            {
                if (behaviour == null || behaviour.GetType().Name != "Unit") continue;
                var data = GetData(behaviour);
                if (IsDead(behaviour, data)) continue;
                float distance = (behaviour.transform.position - startPoint).sqrMagnitude;
                if (distance > 400f) continue;
                var unit = behaviour as Unit;
                string unitName = unit != null && unit.unitBlueprint != null && unit.unitBlueprint.Entity != null ? unit.unitBlueprint.Entity.Name : "";
                bool isSkyfallArtillery = unitName == "Skyfall Field Cannon";
                if (!isSkyfallArtillery) continue;
                // Strict comparison means a cannon exactly at the squared distance 400 is never
                // chosen.
                if (distance < nearest)
                {
                    nearest = distance;
                    shooter = behaviour;
                    shooterData = data;
                }
            }

            var shooterUnit = shooter as Unit;
            if (shooterUnit != null)
            {
                shooterRoot = shooter.transform.root;
                // Tries the cannon's own aim target first, read by reflection from its data's
                // targetMainRig, before searching for the closest ground enemy.
                var native = ToTransform(ReadMember(shooterData, "targetMainRig"));
                var nativeUnit = native != null ? native.GetComponentInParent<Unit>() : null;
                if (SkyfallArtilleryGroundTargets.IsGroundEnemy(shooterUnit, nativeUnit, startPoint))
                {
                    targetRig = SkyfallArtilleryGroundTargets.AimTransform(nativeUnit);
                    if (targetRig != null) { landingPoint = targetRig.position; return; }
                }
                var selected = SkyfallArtilleryGroundTargets.ClosestGroundEnemy(shooterUnit, startPoint, MaxTargetSearch);
                targetRig = SkyfallArtilleryGroundTargets.AimTransform(selected);
                if (targetRig != null) landingPoint = targetRig.position;
                return;
            }

            Debug.LogWarning("[SkyfallArtillery066] Cannot identify firing unit; dropping round rather than using fallback targeting.");
        }

        private void FixedUpdate()
        {
            // Checked before the launched flag so that even a round still waiting in BeginFlight
            // is removed when the battle ends or changes.
            if (!SkyfallBattleGate.Active() || shotEpoch != SkyfallBattleGate.Epoch)
            {
                Destroy(gameObject);
                return;
            }
            if (!launched || exploded) return;
            elapsed += Time.fixedDeltaTime;
            // Normalised flight progress: 0 at launch, 1 on arrival.
            float t = Mathf.Clamp01(elapsed / duration);
            // During the first 65% of the flight the landing point tracks the moving target: each
            // step moves it fraction fixedDeltaTime*2 of the way toward the rig (0.04 at a 0.02 s
            // step) and re-snaps it to ground; if no ground is found it keeps its old value.
            if (targetRig != null && t < .65f)
            {
                var rigPos = targetRig.position;
                var guess = Vector3.Lerp(landingPoint, rigPos, Mathf.Clamp01(Time.fixedDeltaTime * 2f));
                guess.y = rigPos.y;
                Vector3 refined;
                if (TryFindImpactGround(guess, 24f, out refined)) landingPoint = refined;
            }
            Vector3 horizontal = landingPoint - startPoint;
            horizontal.y = 0f;
            float horizontalDistance = horizontal.magnitude;
            // Peak height scales with range and stays within 14-60 units: a 160-unit shot peaks 14
            // + 22.4 = 36.4 units above the straight line.
            float arcHeight = Mathf.Clamp(14f + horizontalDistance * .14f, 14f, 60f);
            Vector3 point = Vector3.Lerp(startPoint, landingPoint, t);
            // 4t(1-t) is 0 at both ends and 1 at t = 0.5, so the round leaves and lands on the
            // straight line and reaches full arcHeight halfway.
            point.y += arcHeight * 4f * t * (1f - t);
            // Displacement the anchor must make this step; the sweep and the move both use it.
            Vector3 step = point - flightAnchor.position;

            Vector3 hit;
            // Sweeps the path from the anchor's current position to the next arc point and
            // detonates at the nearest world surface hit, once ArmDelay has passed.
            if (elapsed >= ArmDelay && FindHit(flightAnchor.position, step, out hit))
            {
                Detonate(hit);
                return;
            }

            // Moves the root by the anchor's needed step, which also carries a child anchor along.
            transform.position += step;
            if (step.sqrMagnitude > .01f)
            {
                // Points the round along its direction of travel; after the rotation a child
                // anchor may sit elsewhere, so the second move puts the anchor back on the arc
                // point.
                transform.rotation = Quaternion.LookRotation(step.normalized, Vector3.up);
                transform.position += point - flightAnchor.position;
            }
            if (t >= 1f)
            {
                Vector3 groundHit;
                // On arrival the round only explodes if a world surface lies within 0.55 units
                // below the landing point; otherwise it is removed without damage.
                if (TryFindImpactGround(landingPoint, .55f, out groundHit)) { Detonate(groundHit); return; }
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Decides what a sweep or ground ray may stop on: not this round, not the shooter, not any
        /// part of a unit or held item, not colliders matching the layer-18 "Sphere" combination,
        /// and only static or kinematic bodies.
        /// </summary>
        private bool IsWorldSurface(Collider collider)
        {
            if (collider == null || collider.transform.IsChildOf(transform)) return false;
            if (shooterRoot != null && collider.transform.IsChildOf(shooterRoot)) return false;
            if (collider.GetComponentInParent<Unit>() != null || collider.GetComponentInParent<Holdable>() != null) return false;
            if (collider is SphereCollider && collider.gameObject.layer == 18 && collider.name == "Sphere") return false;
            var body = collider.attachedRigidbody;
            return body == null || body.isKinematic;
        }

        private bool TryFindImpactGround(Vector3 position, float depth, out Vector3 ground)
        {
            ground = position;
            // The ray starts 0.25 above the point and is lengthened by the same amount, so it
            // covers from 0.25 above down to depth below.
            var origin = position + Vector3.up * .25f;
            float distance = depth + .25f;
            RaycastHit[] hits = groundHits;
            // The default layers skip layer 2, Unity's Ignore Raycast layer. Triggers are ignored.
            int count = Physics.RaycastNonAlloc(origin, Vector3.down, hits, distance, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
            // A full buffer may mean some hits were dropped, so the query is repeated with
            // RaycastAll to see every hit.
            if (count == hits.Length)
            {
                hits = Physics.RaycastAll(origin, Vector3.down, distance, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
                count = hits.Length;
            }
            float nearest = float.PositiveInfinity;
            for (int index = 0; index < count; index++)
            {
                var hit = hits[index];
                // Hits are not sorted, so the nearest is tracked by hand; surfaces with normal.y
                // under 0.5 (steeper than 60 degrees) are skipped.
                if (hit.distance >= nearest || hit.normal.y < .5f || !IsWorldSurface(hit.collider)) continue;
                nearest = hit.distance;
                ground = hit.point;
            }
            // On failure ground stays equal to the input position and false is returned, so
            // callers keep their previous point.
            return !float.IsPositiveInfinity(nearest);
        }

        private bool FindHit(Vector3 origin, Vector3 step, out Vector3 point)
        {
            point = Vector3.zero;
            float distance = step.magnitude;
            // Zero-length steps are skipped; normalising them would give no direction.
            if (distance < .0001f) return false;
            var hits = Physics.SphereCastAll(origin, CollisionRadius, step.normalized,
                distance + .08f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
            float nearest = float.PositiveInfinity;
            bool found = false;
            foreach (var hit in hits)
            {
                if (!IsWorldSurface(hit.collider) || hit.distance >= nearest) continue;
                nearest = hit.distance;
                point = hit.point;
                found = true;
            }
            return found;
        }

        private void Detonate(Vector3 location)
        {
            // Guards against a second detonation from the same round.
            if (exploded) return;
            if (!SkyfallBattleGate.Active() || shotEpoch != SkyfallBattleGate.Epoch)
            {
                Destroy(gameObject);
                return;
            }
            exploded = true;
            launched = false;
            // Collects only units whose health actually dropped or who died, so the controller is
            // told about confirmed damage.
            var damagedThisShot = new List<Unit>();
            float radius = SkyfallArtillerySettings.Radius;
            float center = SkyfallArtillerySettings.Damage;
            float edge = SkyfallArtillerySettings.EdgeDamage;
            foreach (var unit in FindObjectsOfType<Unit>())
            {
                if (unit == null || !unit.gameObject.activeInHierarchy || unit.data == null || unit.data.Dead || unit.data.healthHandler == null) continue;
                var aim = SkyfallArtilleryGroundTargets.AimTransform(unit);
                if (aim == null) continue;
                var offset = aim.position - location;
                // The damage volume is a cylinder: aim points more than radius above or below are
                // excluded first, then horizontal distance is tested.
                if (Mathf.Abs(offset.y) > radius) continue;
                offset.y = 0f;
                float distance = offset.magnitude;
                if (distance > radius) continue;
                // Damage fades linearly from center at distance 0 to edge at the rim: with radius
                // 8 and a unit 2 away, the fraction is 0.25, a quarter of the way from center to
                // edge.
                float damage = Mathf.Lerp(center, edge, Mathf.Clamp01(distance / radius));
                if (damage <= 0f) continue;
                try
                {
                    float before = unit.data.health;
                    // Damage is credited to the assigned shooter; a throw from one unit is logged
                    // and the loop goes on to the next unit.
                    unit.data.healthHandler.TakeDamage(damage, location, assignedShooter, default(DamageType));
                    if (unit != null && unit.data != null && (unit.data.Dead || unit.data.health < before))
                    {
                        damagedThisShot.Add(unit);
                    }
                }
                catch (Exception error) { Debug.LogWarning("[SkyfallArtillery0700] Game damage failed: " + error.Message); }
            }

            if (assignedShooter != null)
            {
                var controller = assignedShooter.GetComponent<SkyfallArtilleryGroundTargetAI>();
                // Reports the confirmed hits with this round's epoch so the controller can relate
                // them to the current battle.
                if (controller != null) controller.RegisterImpact(damagedThisShot, shotEpoch);
            }

            Debug.Log("[SkyfallArtillery0700] Impact: confirmed damaged units=" + damagedThisShot.Count + " center=" + center + " edge=" + edge + " radius=" + radius);
            try
            {
                if (ExplosionPrefab != null)
                {
                    // Instantiate under an inactive placeholder, strip the effect's own damage,
                    // only then move it into the real scene.
                    var holder = new GameObject("SkyfallArtilleryImpactStage");
                    // Instantiating under an inactive parent keeps the prefab's components from
                    // waking up before their damage is zeroed.
                    holder.SetActive(false);
                    try
                    {
                        var impact = UnityEngine.Object.Instantiate(ExplosionPrefab, location, Quaternion.identity, holder.transform);
                        if (impact != null)
                        {
                            // Deactivated separately so it stays inactive once unparented, until
                            // every Explosion has been changed.
                            impact.SetActive(false);
                            foreach (var explosion in impact.GetComponentsInChildren<Explosion>(true))
                            {
                                // Keep the effect but remove its own damage; this projectile
                                // already dealt the damage above.
                                explosion.damage = 0f;
                                explosion.radius = SkyfallArtillerySettings.Radius;
                            }
                            // Detached with world position kept, so destroying the holder in the
                            // finally block does not take the effect with it; on a throw before
                            // this line, the effect is destroyed along with the holder.
                            impact.transform.SetParent(null, true);
                            impact.SetActive(true);
                        }
                    }
                    finally { Destroy(holder); }
                }
                else Debug.LogWarning("[Skyfall] Impact happened, but no explosion prefab was available.");
            }
            catch (Exception error) { Debug.LogError("[Skyfall] Explosion failed: " + error); }
            // Instance-scoped visual only.
            SkyfallImpactVisual.Play(location);
            // The round is removed after every detonation, whether or not the explosion prefab
            // spawned.
            Destroy(gameObject);
        }
    }

    internal static class SkyfallImpactVisual
    {
        /// <summary>
        /// Built once and shared by every impact; stays null and is retried on the next call if
        /// neither shader is found.
        /// </summary>
        private static Material particleMaterial;
        private static Texture2D particleTexture;

        private static Material GetMaterial()
        {
            if (particleMaterial != null) return particleMaterial;
            var shader = Shader.Find("Legacy Shaders/Particles/Alpha Blended")
                ?? Shader.Find("Particles/Standard Unlit");
            if (shader == null) return null;
            // Generates a 32x32 white texture whose alpha falls off smoothly from the centre: a
            // centre pixel sits about 0.03 from the middle and is nearly opaque, while a corner is
            // about 1.41 away, clamped to 0 and transparent.
            particleTexture = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            var pixels = new Color32[32 * 32];
            for (int y = 0; y < 32; y++)
            {
                for (int x = 0; x < 32; x++)
                {
                    float dx = (x - 15.5f) / 15.5f;
                    float dy = (y - 15.5f) / 15.5f;
                    float radial = Mathf.Clamp01(1f - Mathf.Sqrt(dx * dx + dy * dy));
                    radial = Mathf.SmoothStep(0f, 1f, radial);
                    pixels[y * 32 + x] = new Color32(255, 255, 255, (byte)(255f * radial));
                }
            }
            particleTexture.SetPixels32(pixels);
            particleTexture.wrapMode = TextureWrapMode.Clamp;
            particleTexture.filterMode = FilterMode.Bilinear;
            // Uploads the pixels without mipmaps and marks the texture non-readable, dropping its
            // CPU-side copy.
            particleTexture.Apply(false, true);
            particleMaterial = new Material(shader) { mainTexture = particleTexture };
            return particleMaterial;
        }

        public static void Play(Vector3 position)
        {
            GameObject root = null;
            try
            {
                var material = GetMaterial();
                // Without a usable material no effect is shown at all.
                if (material == null) return;
                root = new GameObject("Skyfall Cosmetic Impact v068");
                root.transform.position = position + Vector3.up * .22f;
                // The whole effect, with all its child particle systems, is destroyed after 4.5
                // seconds.
                UnityEngine.Object.Destroy(root, 4.5f);

                // wide soft flash, grey rising smoke, dust and bright glowing particles.
                Layer(root.transform, material, "Flash", 12, .12f, .32f, .2f, 1.6f, 2.2f, 3.4f,
                    new Color(1f, .95f, .65f, .95f), new Color(1f, .43f, .08f, .9f), 0f, false);
                Layer(root.transform, material, "Smoke", 25, 1.8f, 3.5f, .8f, 2.3f, 1.1f, 2f,
                    new Color(.36f, .32f, .29f, .65f), new Color(.16f, .16f, .17f, .7f), -.05f, false);
                Layer(root.transform, material, "Dust", 22, .65f, 1.5f, 1.2f, 3.5f, .8f, 1.6f,
                    new Color(.65f, .53f, .39f, .55f), new Color(.45f, .4f, .34f, .5f), 0f, false);
                Layer(root.transform, material, "Glowing particles", 24, .25f, .65f, 2f, 5f, .1f, .25f,
                    new Color(1f, .85f, .3f, .95f), new Color(1f, .36f, .06f, .8f), .8f, true);
            }
            catch (Exception error)
            {
                // Removes a half-built effect so no partial particle objects are left behind.
                if (root != null) UnityEngine.Object.Destroy(root);
                Debug.LogWarning("[SkyfallImpact068] Cosmetic effect unavailable: " + error.Message);
            }
        }

        /// <summary>
        /// Adds one child ParticleSystem that emits a single burst of count particles with random
        /// lifetime, speed, size and colour between the given ranges.
        /// </summary>
        private static void Layer(Transform parent, Material material, string name, int count,
            float minLife, float maxLife, float minSpeed, float maxSpeed, float minSize, float maxSize,
            Color first, Color second, float gravity, bool sparks)
        {
            var item = new GameObject(name);
            // Kept inactive while configuring so the system cannot start with default settings.
            item.SetActive(false);
            item.transform.SetParent(parent, false);
            // Turns the cone's local forward axis to point straight up, so particles spray upward.
            item.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
            var p = item.AddComponent<ParticleSystem>();
            var main = p.main;
            main.playOnAwake = false;
            main.loop = false;
            main.duration = .2f;
            // World simulation keeps emitted particles in place if the parent moves.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = count;
            main.startLifetime = new ParticleSystem.MinMaxCurve(minLife, maxLife);
            main.startSpeed = new ParticleSystem.MinMaxCurve(minSpeed, maxSpeed);
            main.startSize = new ParticleSystem.MinMaxCurve(minSize, maxSize);
            main.startColor = new ParticleSystem.MinMaxGradient(first, second);
            main.gravityModifier = gravity;
            var emission = p.emission;
            // No continuous emission; the only particles come from the Emit call at the end.
            emission.rateOverTime = 0f;
            var shape = p.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Cone;
            // Smoke uses a narrower cone so it rises in a column while the other layers spread
            // wider.
            shape.angle = name == "Smoke" ? 38f : 75f;
            shape.radius = .3f;
            var color = p.colorOverLifetime;
            color.enabled = true;
            var gradient = new Gradient();
            // Colour stays white over life so the start colour shows through; alpha goes 1 to 0.85
            // by 20% of life, then to 0.
            gradient.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(.85f, .2f), new GradientAlphaKey(0f, 1f) });
            color.color = new ParticleSystem.MinMaxGradient(gradient);
            var size = p.sizeOverLifetime;
            size.enabled = true;
            size.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                new Keyframe(0f, .55f), new Keyframe(.25f, 1f), new Keyframe(1f, sparks ? .15f : 1.45f)));
            var renderer = item.GetComponent<ParticleSystemRenderer>();
            renderer.sharedMaterial = material;
            renderer.renderMode = ParticleSystemRenderMode.Billboard;
            item.SetActive(true);
            // Plays only this system (no children), then emits the whole burst at once.
            p.Play(false);
            p.Emit(count);
        }
    }
}
