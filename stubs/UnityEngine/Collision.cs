// Stand-in for the Unity engine (not Unity itself): collisions and the rigid body's spin and
// kinematic state. No physics step finds contacts; the host or a test says that two objects touch
// (EngineLoop.Collide) and each side's behaviours get OnCollisionEnter, as the physics step sends it.
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2 }

    public partial class Rigidbody
    {
        public Vector3 angularVelocity;
        public bool isKinematic;
        public CollisionDetectionMode collisionDetectionMode;

        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: angularVelocity += torque / mass * Time.fixedDeltaTime; break;
                case ForceMode.Acceleration: angularVelocity += torque * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: angularVelocity += torque / mass; break;
                default: angularVelocity += torque; break;
            }
        }
    }

    public partial struct ContactPoint
    {
        public Vector3 point;
    }

    public partial class Collision
    {
        public Collider collider;
        public ContactPoint[] contacts;
    }

    public static partial class EngineLoop
    {
        /// <summary>Objects a and b, both with colliders, touch at point.</summary>
        public static void Collide(GameObject a, GameObject b, Vector3 point)
        {
            Collider ca = a.GetComponent<Collider>(), cb = b.GetComponent<Collider>();
            if (ca == null || cb == null) return;
            Touch(a, cb, point);
            Touch(b, ca, point);
        }

        static void Touch(GameObject self, Collider other, Vector3 point)
        {
            var collision = new Collision { collider = other, contacts = new[] { new ContactPoint { point = point } } };
            foreach (var b in self.GetComponents<MonoBehaviour>().Where(b => b.enabled && !b.destroyed))
            {
                var m = b.GetType().GetMethod("OnCollisionEnter", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(Collision) }, null);
                try { m?.Invoke(b, new object[] { collision }); }
                catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
            }
        }
    }
}
