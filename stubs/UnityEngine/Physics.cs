// Stand-in for the Unity engine (not Unity's code): a plain physics of boxes, not PhysX.
// Bodies fall, take forces and are kept out of solid colliders; rays and spheres are tested against
// colliders' world bounds; trigger overlaps send OnTriggerEnter and OnTriggerExit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        static string[] layerNames;
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        /// <summary>Reads the layer names from ProjectSettings/TagManager.asset, as the editor does.</summary>
        public static int NameToLayer(string layerName)
        {
            // The names are read once from a file under the app's base directory and kept; a
            // missing file throws here, while Unity's NameToLayer does not.
            layerNames ??= ReadLayers(Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "TagManager.asset"));
            return Array.IndexOf(layerNames, layerName);
        }

        static string[] ReadLayers(string path)
        {
            var layers = new List<string>();
            bool inLayers = false;
            foreach (string line in File.ReadLines(path))
            {
                string text = line.Trim();
                if (text == "layers:") inLayers = true;
                else if (inLayers && text.StartsWith("-")) layers.Add(text.Substring(1).Trim());
                else if (inLayers) break;
            }
            return layers.ToArray();
        }
    }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    /// <summary>
    /// There is no useGravity: Step adds gravity to every non-kinematic body, while in Unity
    /// useGravity can turn it off.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 linearVelocity;
        public float mass = 1f;
        public bool isKinematic;
        internal Vector3 pendingVelocityChange;

        /// <summary>As in Unity, the force acts in the next simulation step, after FixedUpdate.</summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            float scale = mode == ForceMode.Force ? Time.fixedDeltaTime / mass : mode == ForceMode.Acceleration ? Time.fixedDeltaTime
                : mode == ForceMode.Impulse ? 1f / mass : 1f;
            pendingVelocityChange += force * scale;
        }
    }

    public abstract class Collider : Component
    {
        public bool isTrigger;
        public bool enabled = true;
        public Vector3 center;

        public Bounds bounds => new Bounds(transform.TransformPoint(center), LocalHalfSize() * 2);

        /// <summary>Half the size of the world box round the collider, with the transform's scale.</summary>
        internal abstract Vector3 LocalHalfSize();

        internal bool Live => this != null && enabled && gameObject.activeInHierarchy && !gameObject.asset;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        internal override Vector3 LocalHalfSize()
        {
            Vector3 half = Vector3.Scale(transform.lossyScale, size) * 0.5f;
            Quaternion rotation = transform.rotation;
            Vector3 x = rotation * new Vector3(half.x, 0, 0), y = rotation * new Vector3(0, half.y, 0), z = rotation * new Vector3(0, 0, half.z);
            return new Vector3(Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x),
                Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y), Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z));
        }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal override Vector3 LocalHalfSize()
        {
            Vector3 s = transform.lossyScale;
            return Vector3.one * radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
        }
    }

    /// <summary>A capsule along the Y axis.</summary>
    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
        public float height = 1f;

        internal override Vector3 LocalHalfSize()
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z));
            return new Vector3(r, Mathf.Max(height * Mathf.Abs(s.y) * 0.5f, r), r);
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public static class Physics
    {
        const float Contact = 1e-4f;
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        static HashSet<(Collider body, Collider other)> overlaps = new HashSet<(Collider, Collider)>();

        static IEnumerable<Collider> Colliders() =>
            Object.FindObjectsByType<Collider>(FindObjectsSortMode.None).Where(c => c.Live);

        static IEnumerable<Collider> Colliders(int layerMask) =>
            Colliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0);

        internal static void Clear() => overlaps.Clear();

        /// <summary>
        /// Every collider is tested as its world axis-aligned box, so spheres and capsules collide
        /// and trigger at their box corners, unlike Unity's exact shapes.
        /// </summary>
        static bool Overlap(Bounds a, Bounds b)
        {
            for (int i = 0; i < 3; i++)
                if (Mathf.Min(a.max[i], b.max[i]) - Mathf.Max(a.min[i], b.min[i]) <= Contact) return false;
            return true;
        }

        /// <summary>
        /// Only OnTriggerEnter and OnTriggerExit are sent; Unity's OnTriggerStay and OnCollision
        /// messages never are.
        /// </summary>
        internal static void Step(float dt)
        {
            var bodies = Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None);
            Collider[] all = Colliders().ToArray();
            foreach (Rigidbody body in bodies.Where(b => !b.isKinematic))
            {
                body.linearVelocity += body.pendingVelocityChange;
                body.pendingVelocityChange = Vector3.zero;
                body.linearVelocity += gravity * dt;
                Move(body, body.linearVelocity * dt, all);
            }

            var now = new HashSet<(Collider, Collider)>();
            foreach (Rigidbody body in bodies)
                foreach (Collider own in body.GetComponentsInChildren<Collider>().Where(c => c.Live))
                    foreach (Collider other in all)
                        if (BodyOf(other) != body && (own.isTrigger || other.isTrigger) && Overlap(own.bounds, other.bounds))
                            now.Add((own, other));

            foreach (var (own, other) in now.Where(p => !overlaps.Contains(p)).ToList())
            {
                EngineHost.SendMessage(own.gameObject, "OnTriggerEnter", other);
                EngineHost.SendMessage(other.gameObject, "OnTriggerEnter", own);
            }
            foreach (var (own, other) in overlaps.Where(p => !now.Contains(p)).ToList())
            {
                if (!own.Live || !other.Live) continue;
                EngineHost.SendMessage(own.gameObject, "OnTriggerExit", other);
                EngineHost.SendMessage(other.gameObject, "OnTriggerExit", own);
            }
            overlaps = now;
        }

        static Rigidbody BodyOf(Collider collider)
        {
            for (Transform t = collider.transform; t != null; t = t.parent)
                if (t.GetComponent<Rigidbody>() is Rigidbody body) return body;
            return null;
        }

        /// <summary>Moves a body axis by axis (up and down first), stopping it at the face of any solid collider.</summary>
        static void Move(Rigidbody body, Vector3 delta, Collider[] all)
        {
            Collider[] own = body.GetComponentsInChildren<Collider>().Where(c => c.Live && !c.isTrigger).ToArray();
            Collider[] solid = all.Where(c => !c.isTrigger && !own.Contains(c)).ToArray();
            foreach (int axis in new[] { 1, 0, 2 })
            {
                if (delta[axis] == 0) continue;
                Vector3 position = body.transform.position;
                position[axis] += delta[axis];
                body.transform.position = position;
                foreach (Collider collider in own)
                {
                    foreach (Collider other in solid)
                    {
                        Bounds b = collider.bounds, c = other.bounds;
                        if (!Overlap(b, c)) continue;
                        position[axis] += delta[axis] > 0 ? c.min[axis] - b.max[axis] : c.max[axis] - b.min[axis];
                        body.transform.position = position;
                        Vector3 velocity = body.linearVelocity;
                        velocity[axis] = 0;
                        body.linearVelocity = velocity;
                    }
                }
            }
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            Raycast(origin, direction, out _, maxDistance, layerMask);

        /// <summary>The nearest collider on the mask that the ray enters; one it starts in is not hit.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            float best = float.PositiveInfinity;
            foreach (Collider collider in Colliders(layerMask))
            {
                // The ray meets the bounds box, so a sphere is hit at its box face and not on its
                // surface as in Unity.
                Bounds b = collider.bounds;
                if (b.Contains(origin)) continue;
                float near = 0, far = maxDistance;
                for (int i = 0; i < 3 && near <= far; i++)
                {
                    if (Mathf.Abs(dir[i]) < 1e-8f)
                    {
                        if (origin[i] < b.min[i] || origin[i] > b.max[i]) near = float.PositiveInfinity;
                        continue;
                    }
                    float t1 = (b.min[i] - origin[i]) / dir[i], t2 = (b.max[i] - origin[i]) / dir[i];
                    near = Mathf.Max(near, Mathf.Min(t1, t2));
                    far = Mathf.Min(far, Mathf.Max(t1, t2));
                }
                if (near > far || near >= best) continue;
                best = near;
                hitInfo = new RaycastHit { point = origin + dir * near, distance = near, collider = collider };
            }
            return hitInfo.collider != null;
        }

        /// <summary>
        /// Measures the distance to each collider's bounds box and not to its shape, unlike Unity.
        /// </summary>
        public static bool CheckSphere(Vector3 position, float radius, int layerMask)
        {
            foreach (Collider collider in Colliders(layerMask))
            {
                Bounds b = collider.bounds;
                Vector3 closest = new Vector3(Mathf.Clamp(position.x, b.min.x, b.max.x),
                    Mathf.Clamp(position.y, b.min.y, b.max.y), Mathf.Clamp(position.z, b.min.z, b.max.z));
                if (Vector3.Distance(closest, position) <= radius) return true;
            }
            return false;
        }
    }
}
