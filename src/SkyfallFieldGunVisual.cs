/*
 * Builds a field-gun model from Unity primitives and generated meshes under one child root when
 * the component starts. It then hides the object's other renderers and lifts or lowers that root
 * onto the ground beneath it. BuildModel creates the root and six colored materials, then places
 * the parts through Box, Ball, Cylinder and Bar, which all go through Part. CreateWheel, TorusRing
 * and PolygonPlate build the custom meshes. Each primitive part loses its collider, and a
 * coroutine later averages the gap from four sample points down to the terrain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace VallaTec
{
    /// <summary>
    /// Full field-gun model.
    /// Open-spoke COG wheels, raised split shield, gun pivot elevated to 28 degrees.
    /// Existing Trail Carriage visuals are hidden. Game colliders, hitboxes, and bullets stay unchanged.
    /// </summary>
    public class SkyfallFieldGunVisual : MonoBehaviour
    {
        /// <summary>
        /// Parent of every generated part; BuildModel uses a non-null value to mean the model is
        /// already built, and SnapToMapGround moves this transform rather than the unit itself.
        /// </summary>
        private GameObject modelRoot;
        /// <summary>
        /// Each material is one instance assigned as sharedMaterial to every part of its color, so
        /// changing one of these recolors all of those parts at once.
        /// </summary>
        private Material oliveMaterial;
        private Material darkOliveMaterial;
        private Material edgeMaterial;
        private Material steelMaterial;
        private Material tireMaterial;
        private Material hubMaterial;

        private void Start()
        {
            // An exception partway through leaves the parts made so far in place, and the original
            // renderers stay visible unless HideOriginalRenderers had already been reached.
            try
            {
                BuildModel();
            }
            catch (Exception e)
            {
                Debug.LogError("[Skyfall] v0.6.3 visual model failed: " + e);
            }
        }

        private Material MakeMaterial(Color color)
        {
            // Shader.Find returns null when the named shader is not in the build, which is why a
            // second name is tried.
            Shader shader = Shader.Find("Standard");
            if (shader == null) shader = Shader.Find("Diffuse");
            return new Material(shader) { color = color };
        }

        private void BuildModel()
        {
            if (modelRoot != null) return;

            modelRoot = new GameObject("SkyfallFieldGunModel_v063");
            modelRoot.transform.SetParent(transform, false);
            modelRoot.transform.localPosition = Vector3.zero;
            modelRoot.transform.localRotation = Quaternion.identity;
            modelRoot.transform.localScale = Vector3.one;

            oliveMaterial = MakeMaterial(new Color(0.39f, 0.45f, 0.29f));
            darkOliveMaterial = MakeMaterial(new Color(0.24f, 0.29f, 0.18f));
            edgeMaterial = MakeMaterial(new Color(0.48f, 0.51f, 0.34f));
            steelMaterial = MakeMaterial(new Color(0.24f, 0.26f, 0.26f));
            tireMaterial = MakeMaterial(new Color(0.13f, 0.15f, 0.15f));
            hubMaterial = MakeMaterial(new Color(0.39f, 0.40f, 0.34f));

            // Wheel centres sit 0.475 up and the tire reaches 0.415 + 0.045 = 0.46 out, so each
            // tire bottom is 0.015 above the root; the ground samples use 0.01 at the same x and
            // z.
            CreateWheel("LeftSpokedWheel", -0.76f, 0.475f, -0.24f);
            CreateWheel("RightSpokedWheel", 0.76f, 0.475f, -0.24f);

            Box("AxleHousing", new Vector3(0.0f, 0.49f, -0.24f), new Vector3(1.36f, 0.12f, 0.14f), darkOliveMaterial);
            Box("Undercarriage", new Vector3(0.0f, 0.57f, -0.22f), new Vector3(0.58f, 0.20f, 1.06f), oliveMaterial);
            Box("AngledFrontBrace", new Vector3(0.0f, 0.68f, 0.18f), new Vector3(0.48f, 0.20f, 0.40f), darkOliveMaterial, Quaternion.Euler(-15.0f, 0.0f, 0.0f));

            Bar("LeftRearTrail", new Vector3(-0.20f, 0.53f, -0.53f), new Vector3(-0.54f, 0.16f, -2.08f), 0.15f, 0.13f, oliveMaterial);
            Bar("RightRearTrail", new Vector3(0.20f, 0.53f, -0.53f), new Vector3(0.54f, 0.16f, -2.08f), 0.15f, 0.13f, oliveMaterial);
            // A box centred at 0.13 and 0.12 tall has its bottom at 0.07, the height the ground
            // samples use for the trail ends.
            Box("LeftTrailEnd", new Vector3(-0.54f, 0.13f, -2.08f), new Vector3(0.30f, 0.12f, 0.23f), darkOliveMaterial);
            Box("RightTrailEnd", new Vector3(0.54f, 0.13f, -2.08f), new Vector3(0.30f, 0.12f, 0.23f), darkOliveMaterial);
            Bar("RearCrossSupport", new Vector3(-0.29f, 0.33f, -1.01f), new Vector3(0.29f, 0.33f, -1.01f), 0.07f, 0.09f, steelMaterial);

            // With thickness 0.075 each plate spans z 0.3525 to 0.4275, so the edge bars and
            // rivets at shieldZ + 0.05 = 0.44 sit just in front of the plate face.
            float shieldZ = 0.39f;
            PolygonPlate("ShieldLeft", new Vector2[]
            {
                new Vector2(-0.88f, 0.65f),
                new Vector2(-0.85f, 1.44f),
                new Vector2(-0.68f, 1.57f),
                new Vector2(-0.22f, 1.57f),
                new Vector2(-0.18f, 1.12f),
                new Vector2(-0.10f, 0.65f)
            }, shieldZ, 0.075f, oliveMaterial);
            // Starts at the outer bottom corner, as the left plate does, so the fan from point 0
            // sees every point past the inner notch.
            PolygonPlate("ShieldRight", new Vector2[]
            {
                new Vector2(0.88f, 0.65f),
                new Vector2(0.10f, 0.65f),
                new Vector2(0.18f, 1.12f),
                new Vector2(0.22f, 1.57f),
                new Vector2(0.68f, 1.57f),
                new Vector2(0.85f, 1.44f)
            }, shieldZ, 0.075f, oliveMaterial);

            Bar("ShieldLeftTop", new Vector3(-0.83f, 1.48f, shieldZ + 0.05f), new Vector3(-0.24f, 1.59f, shieldZ + 0.05f), 0.04f, 0.04f, edgeMaterial);
            Bar("ShieldRightTop", new Vector3(0.24f, 1.59f, shieldZ + 0.05f), new Vector3(0.83f, 1.48f, shieldZ + 0.05f), 0.04f, 0.04f, edgeMaterial);
            // Four x positions at two heights give eight rivets, all sharing two names.
            foreach (float x in new[] { -0.74f, -0.29f, 0.29f, 0.74f })
            {
                Ball("ShieldRivetLower", new Vector3(x, 0.77f, shieldZ + 0.05f), 0.055f, steelMaterial);
                Ball("ShieldRivetUpper", new Vector3(x, 1.37f, shieldZ + 0.05f), 0.055f, steelMaterial);
            }

            Bar("ShieldLeftStrut", new Vector3(-0.52f, 0.63f, 0.32f), new Vector3(-0.32f, 1.00f, -0.18f), 0.05f, 0.05f, darkOliveMaterial);
            Bar("ShieldRightStrut", new Vector3(0.52f, 0.63f, 0.32f), new Vector3(0.32f, 1.00f, -0.18f), 0.05f, 0.05f, darkOliveMaterial);

            // Children of this pivot are placed in its tilted space; Euler -28 on X tips the
            // pivot's +Z upward by 28 degrees.
            GameObject gunPivot = new GameObject("ElevatedGunPivot_28deg");
            gunPivot.transform.SetParent(modelRoot.transform, false);
            gunPivot.transform.localPosition = new Vector3(0.0f, 1.07f, 0.03f);
            gunPivot.transform.localRotation = Quaternion.Euler(-28.0f, 0.0f, 0.0f);
            Transform gun = gunPivot.transform;

            // Gun parts lie along the pivot's Z: the barrel spans 0.90 to 2.50, the muzzle band
            // ends at 2.555, and the dark muzzle ends near 2.575.
            Box("GunBreech", new Vector3(0.0f, 0.0f, -0.07f), new Vector3(0.37f, 0.31f, 0.52f), darkOliveMaterial, Quaternion.identity, gun);
            Cylinder("RecoilHousing", new Vector3(0.0f, 0.0f, 0.43f), 0.21f, 0.92f, steelMaterial, gun);
            Cylinder("BarrelCollar", new Vector3(0.0f, 0.0f, 0.92f), 0.165f, 0.24f, darkOliveMaterial, gun);
            Cylinder("LongGunBarrel", new Vector3(0.0f, 0.0f, 1.70f), 0.105f, 1.60f, steelMaterial, gun);
            Cylinder("MuzzleBand", new Vector3(0.0f, 0.0f, 2.48f), 0.134f, 0.15f, darkOliveMaterial, gun);
            Cylinder("DarkMuzzle", new Vector3(0.0f, 0.0f, 2.565f), 0.075f, 0.019f, tireMaterial, gun);
            // These supports are children of the root, not the pivot, so they stay upright; their
            // top ends meet the pivot at height 1.07.
            Bar("LeftGunSupport", new Vector3(-0.36f, 0.58f, 0.07f), new Vector3(-0.18f, 1.07f, 0.04f), 0.12f, 0.15f, oliveMaterial);
            Bar("RightGunSupport", new Vector3(0.36f, 0.58f, 0.07f), new Vector3(0.18f, 1.07f, 0.04f), 0.12f, 0.15f, oliveMaterial);

            // An empty marker just past the dark muzzle; at 2.59 along a 28 degree tilt it sits
            // about 1.22 above and 2.29 ahead of the pivot, near (0, 2.29, 2.32) in root space.
            GameObject muzzle = new GameObject("SkyfallVisualMuzzlePoint");
            muzzle.transform.SetParent(gun, false);
            muzzle.transform.localPosition = new Vector3(0.0f, 0.0f, 2.59f);

            // Hiding must come after modelRoot exists, because HideOriginalRenderers dereferences
            // it to skip the new parts.
            HideOriginalRenderers();
            StartCoroutine(SnapToMapGround());
            Debug.Log("[Skyfall] v0.6.3 field gun visual built: open-spoke wheels, shaped shield, upward barrel.");
        }

        private void HideOriginalRenderers()
        {
            // The true argument includes inactive children. Particle renderers and anything under
            // the model root stay on, and renderers added after this call are not hidden.
            foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
            {
                if (renderer == null) continue;
                if (renderer is ParticleSystemRenderer) continue;
                if (renderer.transform.IsChildOf(modelRoot.transform)) continue;
                renderer.enabled = false;
            }
        }

        private IEnumerator SnapToMapGround()
        {
            // Ground is sampled only after two physics steps and one more frame; if the model root
            // was destroyed in the meantime, the coroutine ends with no change.
            yield return new WaitForFixedUpdate();
            yield return new WaitForFixedUpdate();
            yield return null;
            if (modelRoot == null) yield break;

            // Points under both tire bottoms and both trail-end bottoms, in root space, so the
            // average reflects all four contact points.
            Vector3[] samples = new Vector3[]
            {
                new Vector3(-0.76f, 0.01f, -0.24f),
                new Vector3( 0.76f, 0.01f, -0.24f),
                new Vector3(-0.54f, 0.07f, -2.08f),
                new Vector3( 0.54f, 0.07f, -2.08f)
            };

            float sum = 0.0f;
            int count = 0;
            foreach (Vector3 local in samples)
            {
                Vector3 world = modelRoot.transform.TransformPoint(local);
                // Casts from 3 above each sample down 12, so ground from 3 above to 9 below the
                // point is found; the default layers test every layer but layer 2, and trigger
                // colliders are ignored.
                RaycastHit[] hits = Physics.RaycastAll(world + Vector3.up * 3.0f, Vector3.down, 12.0f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
                // The smallest hit distance from the cast origin is the highest qualifying surface
                // at that sample.
                float best = float.PositiveInfinity;
                float bestY = 0.0f;
                foreach (RaycastHit hit in hits)
                {
                    if (hit.collider == null) continue;
                    // Colliders under this object, on rigidbodies, or with a normal steeper than y
                    // 0.55 (about 57 degrees from vertical) are not counted as ground.
                    if (hit.collider.transform.IsChildOf(transform)) continue;
                    if (hit.collider.attachedRigidbody != null) continue;
                    if (hit.normal.y < 0.55f) continue;
                    if (hit.distance < best) { best = hit.distance; bestY = hit.point.y; }
                }
                if (best < float.PositiveInfinity)
                {
                    sum += bestY - world.y;
                    count++;
                }
            }

            if (count > 0)
            {
                // The model rises by the mean gap plus 0.012. If each of four samples is 0.05
                // above its ground, the sum is -0.2, the mean is -0.05, and the root moves by
                // -0.038. Samples that found no ground are left out of the mean, and the model is
                // only shifted, never tilted.
                float offset = sum / count + 0.012f;
                modelRoot.transform.position += Vector3.up * offset;
                Debug.Log("[Skyfall] v0.6.3 model grounded; terrain samples=" + count);
            }
            else
            {
                Debug.LogWarning("[Skyfall] Field gun: no map ground collider found; using unit root height.");
            }
        }

        private GameObject Part(string name, PrimitiveType type, Vector3 pos, Quaternion rot, Vector3 scale, Material material, Transform parent = null)
        {
            GameObject part = GameObject.CreatePrimitive(type);
            part.name = name;
            // With no parent given, the part goes under the model root; the false argument keeps
            // the local values set below, not the world pose.
            part.transform.SetParent(parent ?? modelRoot.transform, false);
            part.transform.localPosition = pos;
            part.transform.localRotation = rot;
            part.transform.localScale = scale;
            Collider collider = part.GetComponent<Collider>();
            // Object.Destroy is deferred to the end of the frame, so the primitive's collider
            // exists briefly; the ground casts run later and also skip colliders under this
            // object.
            if (collider != null) Object.Destroy(collider);
            Renderer renderer = part.GetComponent<Renderer>();
            if (renderer != null) renderer.sharedMaterial = material;
            return part;
        }

        private GameObject Box(string name, Vector3 pos, Vector3 scale, Material material, Quaternion? rotation = null, Transform parent = null)
        {
            return Part(name, PrimitiveType.Cube, pos, rotation ?? Quaternion.identity, scale, material, parent);
        }

        private GameObject Ball(string name, Vector3 pos, float diameter, Material material, Transform parent = null)
        {
            return Part(name, PrimitiveType.Sphere, pos, Quaternion.identity, Vector3.one * diameter, material, parent);
        }

        private GameObject Cylinder(string name, Vector3 pos, float radius, float length, Material material, Transform parent = null)
        {
            // The primitive is one unit across and two units tall along Y, so X and Z scale give
            // its width and half the length gives its full length; Euler 90 on X turns that Y axis
            // onto local Z.
            return Part(name, PrimitiveType.Cylinder, pos, Quaternion.Euler(90.0f, 0.0f, 0.0f), new Vector3(radius, length * 0.5f, radius), material, parent);
        }

        private GameObject Bar(string name, Vector3 from, Vector3 to, float width, float height, Material material)
        {
            Vector3 delta = to - from;
            // The box is centred between the end points, stretched to their distance along Z, and
            // turned so its Z points from one end to the other; width maps to X and height to Y.
            return Box(name, (from + to) * 0.5f, new Vector3(width, height, delta.magnitude), material, Quaternion.LookRotation(delta.normalized, Vector3.up));
        }

        private void CreateWheel(string name, float x, float y, float z)
        {
            GameObject wheel = new GameObject(name);
            wheel.transform.SetParent(modelRoot.transform, false);
            wheel.transform.localPosition = new Vector3(x, y, z);

            // The torus lies in the wheel's YZ plane, so the wheel faces along X like the axle;
            // the tire spans radii 0.37 to 0.46 and the rim 0.331 to 0.379.
            TorusRing(name + "Tire", wheel.transform, 0.415f, 0.045f, tireMaterial);
            TorusRing(name + "SteelRim", wheel.transform, 0.355f, 0.024f, hubMaterial);
            // Turning 90 degrees on Z lays the hub's axis along the X axle; 0.26 across gives the
            // hub a radius of 0.13.
            Part(name + "Hub", PrimitiveType.Cylinder, Vector3.zero, Quaternion.Euler(0.0f, 0.0f, 90.0f), new Vector3(0.26f, 0.12f, 0.26f), darkOliveMaterial, wheel.transform);
            // Ten spokes 36 degrees apart, each from the hub's edge (0.13) to the rim (0.355); the
            // cylinder's Y axis is turned onto the spoke.
            for (int i = 0; i < 10; i++)
            {
                float angle = i * Mathf.PI * 2.0f / 10.0f;
                Vector3 radial = new Vector3(0.0f, Mathf.Cos(angle), Mathf.Sin(angle));
                Vector3 a = radial * 0.13f;
                Vector3 b = radial * 0.355f;
                Vector3 delta = b - a;
                Part(name + "Spoke" + i, PrimitiveType.Cylinder, (a + b) * 0.5f, Quaternion.FromToRotation(Vector3.up, delta.normalized), new Vector3(0.021f, delta.magnitude * 0.5f, 0.021f), hubMaterial, wheel.transform);
            }
        }

        private void TorusRing(string name, Transform parent, float ringRadius, float tubeRadius, Material material)
        {
            const int rings = 32;
            const int sides = 8;
            // One extra ring and side repeat the seam positions so the grid indexes as a plain
            // rectangle: 33 × 9 = 297 vertices and 32 × 8 × 6 = 1536 triangle indices.
            Vector3[] vertices = new Vector3[(rings + 1) * (sides + 1)];
            int[] triangles = new int[rings * sides * 6];
            int v = 0;

            for (int ring = 0; ring <= rings; ring++)
            {
                float u = (Mathf.PI * 2.0f) * ring / rings;
                for (int side = 0; side <= sides; side++)
                {
                    float s = (Mathf.PI * 2.0f) * side / sides;
                    float radial = ringRadius + tubeRadius * Mathf.Cos(s);
                    // u runs around the wheel in Y and Z, s runs around the tube, and the tube's
                    // cross-section offset goes into X and the radial distance.
                    vertices[v++] = new Vector3(tubeRadius * Mathf.Sin(s), Mathf.Cos(u) * radial, Mathf.Sin(u) * radial);
                }
            }

            int t = 0;
            for (int ring = 0; ring < rings; ring++)
            {
                for (int side = 0; side < sides; side++)
                {
                    // a and b are the same side on neighbouring rings; since side stays below
                    // sides, a + 1 and b + 1 never leave their own rings.
                    int a = ring * (sides + 1) + side;
                    int b = (ring + 1) * (sides + 1) + side;
                    triangles[t++] = a;
                    triangles[t++] = b;
                    triangles[t++] = a + 1;
                    triangles[t++] = a + 1;
                    triangles[t++] = b;
                    triangles[t++] = b + 1;
                }
            }

            Mesh mesh = new Mesh();
            mesh.name = name;
            mesh.vertices = vertices;
            mesh.triangles = triangles;
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            GameObject torus = new GameObject(name);
            torus.transform.SetParent(parent, false);
            torus.AddComponent<MeshFilter>().sharedMesh = mesh;
            torus.AddComponent<MeshRenderer>().sharedMaterial = material;
        }

        /// <summary>
        /// Vertices are in root space directly: the first count entries form the front cap at z +
        /// thickness/2 and the rest the back cap at z - thickness/2.
        /// </summary>
        private void PolygonPlate(string name, Vector2[] outline, float z, float thickness, Material material)
        {
            int count = outline.Length;
            Vector3[] vertices = new Vector3[count * 2];
            for (int i = 0; i < count; i++)
            {
                vertices[i] = new Vector3(outline[i].x, outline[i].y, z + thickness * 0.5f);
                vertices[count + i] = new Vector3(outline[i].x, outline[i].y, z - thickness * 0.5f);
            }

            List<int> triangles = new List<int>();
            float area = 0.0f;
            // Summing cross products of consecutive points gives twice the signed area. Both
            // shield outlines run up one side, across the top and down, which in x-right, y-up
            // axes gives a negative sum and so the first branch.
            for (int i = 0; i < count; i++)
            {
                Vector2 a = outline[i];
                Vector2 b = outline[(i + 1) % count];
                area += a.x * b.y - b.x * a.y;
            }
            bool ccw = area < 0.0f;

            // Each cap is a fan of count - 2 triangles from point 0, so a six-point outline gives
            // four per cap; the back cap lists its points in the opposite order to face the other
            // way.
            for (int i = 1; i < count - 1; i++)
            {
                if (ccw)
                {
                    triangles.Add(0);
                    triangles.Add(i + 1);
                    triangles.Add(i);
                    triangles.Add(count);
                    triangles.Add(count + i);
                    triangles.Add(count + i + 1);
                }
                else
                {
                    triangles.Add(0);
                    triangles.Add(i);
                    triangles.Add(i + 1);
                    triangles.Add(count);
                    triangles.Add(count + i + 1);
                    triangles.Add(count + i);
                }
            }

            // Each outline edge becomes a two-triangle quad joining front and back; these walls
            // reuse the cap vertices, so RecalculateNormals blends cap and wall normals at the
            // corners.
            for (int i = 0; i < count; i++)
            {
                int next = (i + 1) % count;
                triangles.Add(i);
                triangles.Add(next);
                triangles.Add(count + i);
                triangles.Add(next);
                triangles.Add(count + next);
                triangles.Add(count + i);
            }

            Mesh mesh = new Mesh();
            mesh.name = name;
            mesh.vertices = vertices;
            mesh.triangles = triangles.ToArray();
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            GameObject plate = new GameObject(name);
            plate.transform.SetParent(modelRoot.transform, false);
            plate.AddComponent<MeshFilter>().sharedMesh = mesh;
            plate.AddComponent<MeshRenderer>().sharedMaterial = material;
        }
    }
}
