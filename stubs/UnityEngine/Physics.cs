// Stand-in for the engine (UnityEngine): rigidbodies, box and sphere colliders, and ray and sphere
// casts against them. Nothing is simulated: bodies keep the values they are given.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool useGravity = true;
        public bool isKinematic;
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        // Distance along the unit direction at which a sphere of the given radius first touches the
        // collider; a cast that starts inside it finds nothing.
        internal abstract bool Cast(Vector3 origin, Vector3 direction, float radius, out float distance, out Vector3 normal);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override bool Cast(Vector3 origin, Vector3 direction, float radius, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            // Works in the box's own space, where a unit step of the ray keeps its length in world units.
            Vector3 start = transform.InverseTransformPoint(origin);
            Vector3 step = transform.InverseTransformPoint(origin + direction) - start;
            Vector3 scale = transform.lossyScale;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            int axis = 0;
            for (int index = 0; index < 3; index++)
            {
                // Widening each half extent by the radius sweeps the sphere against a box with
                // square edges and corners. Near an edge, a sphere cast can therefore hit earlier
                // than the engine's rounded sweep, or hit where that sweep would miss.
                float half = Pick(size, index) * 0.5f + radius / Math.Abs(Pick(scale, index));
                float from = Pick(start, index) - Pick(center, index), along = Pick(step, index);
                if (Math.Abs(along) < 1e-9f)
                {
                    if (Math.Abs(from) > half) return false;
                    continue;
                }
                float near = (-Math.Sign(along) * half - from) / along, far = (Math.Sign(along) * half - from) / along;
                if (near > enter)
                {
                    enter = near;
                    axis = index;
                }
                exit = Math.Min(exit, far);
            }
            if (enter > exit || enter < 0f) return false;
            Vector3 face = Vector3.zero;
            if (axis == 0) face.x = -Math.Sign(step.x);
            else if (axis == 1) face.y = -Math.Sign(step.y);
            else face.z = -Math.Sign(step.z);
            distance = enter;
            normal = transform.rotation * face;
            return true;
        }

        static float Pick(Vector3 value, int index)
        {
            return index == 0 ? value.x : index == 1 ? value.y : value.z;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override bool Cast(Vector3 origin, Vector3 direction, float castRadius, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 scale = transform.lossyScale;
            Vector3 middle = transform.TransformPoint(center);
            float reach = radius * Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z))) + castRadius;
            Vector3 offset = origin - middle;
            float b = Vector3.Dot(offset, direction);
            float c = offset.sqrMagnitude - reach * reach;
            float discriminant = b * b - c;
            if (c <= 0f || discriminant < 0f) return false;
            distance = -b - Mathf.Sqrt(discriminant);
            if (distance < 0f) return false;
            normal = (origin + direction * distance - middle).normalized;
            return true;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            foreach (RaycastHit hit in Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction))
            {
                if (found && hit.distance >= hitInfo.distance) continue;
                hitInfo = hit;
                found = true;
            }
            return found;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            return Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            List<RaycastHit> hits = Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction);
            int count = Math.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, count);
            return count;
        }

        /// <summary>
        /// Colliders that already overlap the sphere at origin are left out here, because both Cast
        /// methods reject a start inside. The engine's SphereCastAll returns them with distance 0,
        /// a zero point and a normal opposite the sweep.
        /// </summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            return Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        }

        // One hit for each enabled collider on an object active in the scene, in no set order.
        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3 unit = direction.normalized;
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                if (!collider.enabled || (layerMask & (1 << collider.gameObject.layer)) == 0) continue;
                if (collider.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
                float distance;
                Vector3 normal;
                if (!collider.Cast(origin, unit, radius, out distance, out normal) || distance > maxDistance) continue;
                hits.Add(new RaycastHit
                {
                    point = origin + unit * distance - normal * radius,
                    normal = normal,
                    distance = distance,
                    collider = collider
                });
            }
            return hits;
        }
    }
}
