// Stand-in for the Unity engine (not Unity itself): the rigid body. Forces change the velocity it
// holds; no physics step moves it.
namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    public partial class Rigidbody : Component
    {
        public float mass = 1f;
        public Vector3 linearVelocity;

        public void AddForce(Vector3 force, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: linearVelocity += force / mass * Time.fixedDeltaTime; break;
                case ForceMode.Acceleration: linearVelocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: linearVelocity += force / mass; break;
                default: linearVelocity += force; break;
            }
        }
    }
}
