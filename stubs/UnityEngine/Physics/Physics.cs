// Stand-in for the engine's physics: a Rigidbody moves and turns by the force and torque it is given, slows
// down and comes to rest at exactly zero velocity; a raycast tests the ray against the colliders' bounds only.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public class Rigidbody : Component
    {
        static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        const float RestSpeed = 0.05f;

        public Rigidbody()
        {
            PlayerLoop.AddUpdater(Simulate);
            bodies.Add(this);
        }

        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool isKinematic { get; set; }
        public float maxAngularVelocity { get; set; } = 7f;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            velocity += mode == ForceMode.Impulse ? force / mass : mode == ForceMode.VelocityChange ? force : mode == ForceMode.Acceleration ? force * PlayerLoop.FrameSeconds : force / mass * PlayerLoop.FrameSeconds;
        }

        public void AddTorque(Vector3 torque) => AddTorque(torque, ForceMode.Force);

        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            if (isKinematic) return;
            // Torque is divided by mass here, not by an inertia tensor as in Unity.
            // ForceMode.Acceleration takes this same mass-divided branch.
            angularVelocity += mode == ForceMode.Impulse ? torque / mass : mode == ForceMode.VelocityChange ? torque : torque / mass * PlayerLoop.FrameSeconds;
            angularVelocity = Vector3.ClampMagnitude(angularVelocity, maxAngularVelocity);
        }

        public void Sleep() { velocity = Vector3.zero; angularVelocity = Vector3.zero; }

        // One step per frame: move, turn, then slow down; below a small speed the body rests at zero.
        static void Simulate()
        {
            bodies.RemoveAll(b => b.destroyed);
            float dt = Time.deltaTime;
            foreach (Rigidbody b in bodies.ToArray())
            {
                // Bodies here neither fall under gravity nor collide with colliders or with each
                // other, and they send no collision messages; Unity applies gravity by default and
                // resolves contacts.
                if (b.isKinematic || b.gameObject == null || !b.gameObject.activeInHierarchy) continue;
                if (b.velocity == Vector3.zero && b.angularVelocity == Vector3.zero) continue;
                b.transform.position += b.velocity * dt;
                float angle = b.angularVelocity.magnitude * Mathf.Rad2Deg * dt;
                if (angle > 0) b.transform.rotation = Quaternion.AngleAxis(angle, b.angularVelocity) * b.transform.rotation;
                // Velocity falls every frame even at drag 0, by the factor 1 - dt·(1+drag)·2. For
                // example, dt 0.02 with drag 0 gives 0.96. Below 0.05 the velocity snaps to zero.
                // In Unity, zero drag keeps the velocity.
                float slow = Mathf.Clamp01(1f - dt * (1f + b.drag) * 2f);
                b.velocity = b.velocity.magnitude < RestSpeed ? Vector3.zero : b.velocity * slow;
                b.angularVelocity = b.angularVelocity.magnitude < RestSpeed ? Vector3.zero : b.angularVelocity * Mathf.Clamp01(1f - dt * (1f + b.angularDrag) * 2f);
            }
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public PhysicMaterial material { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, transform.lossyScale);

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            // Every shape is tested as an axis-aligned box. A sphere counts as its enclosing cube,
            // and a capsule or mesh collider counts as its transform's scale, ignoring radius,
            // height and mesh. Unity tests the real shape.
            if (!bounds.IntersectRay(ray, out float d) || d > maxDistance) return false;
            // The normal always points back along the ray, where Unity gives the surface normal at
            // the hit.
            hitInfo = new RaycastHit { point = ray.GetPoint(d), distance = d, collider = this, normal = -ray.direction };
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.Scale(transform.lossyScale, size));
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), transform.lossyScale * (radius * 2));
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }

    public class PhysicMaterial : Object
    {
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public struct ContactPoint
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Vector3 relativeVelocity { get; internal set; }
        public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
    }

    public static class Physics
    {
        /// <summary>
        /// Setting this false does not stop the bodies, since Simulate never reads it; in Unity it
        /// stops the automatic physics step.
        /// </summary>
        public static bool autoSimulation { get; set; } = true;

        public static bool Raycast(Ray ray) => Raycast(ray, out _, float.PositiveInfinity);
        public static bool Raycast(Ray ray, float maxDistance) => Raycast(ray, out _, maxDistance);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray, out hitInfo, maxDistance, -1);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, -1);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) => Raycast(new Ray(origin, direction), out _, maxDistance, -1);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : default;
            return hits.Length > 0;
        }

        public static RaycastHit[] RaycastAll(Ray ray) => RaycastAll(ray, float.PositiveInfinity, -1);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) => RaycastAll(ray, maxDistance, -1);

        // The nearest hit first.
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.Raycast(ray, out RaycastHit hit, maxDistance)) hits.Add(hit);
            }
            // Hits are sorted nearest first, whereas Unity's RaycastAll returns them in no set
            // order.
            return hits.OrderBy(h => h.distance).ToArray();
        }
    }

    public static class LayerMask
    {
        /// <summary>
        /// Only "UI" and "Default" are known. Any other name gives -1, including Unity's built-in
        /// "Water" and "Ignore Raycast" layers.
        /// </summary>
        public static int NameToLayer(string layerName) => layerName == "UI" ? 5 : layerName == "Default" ? 0 : -1;
    }
}
