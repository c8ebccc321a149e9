// Stand-in for the Unity engine (not Unity itself): the character controller. It moves by the motion
// it is given and stops on the ground below it (any other collider that a ray straight down from its
// centre meets); it slides through walls. It is grounded when a downward move ends on the ground.
namespace UnityEngine
{
    public partial class CharacterController : Collider
    {
        public float height = 2f;
        public float radius = 0.5f;
        public Vector3 center;
        public float skinWidth = 0.08f;
        public bool isGrounded { get; private set; }

        public void Move(Vector3 motion)
        {
            isGrounded = false;
            RaycastHit hit;
            if (motion.y <= 0f && Physics.Raycast(new Ray(transform.position + center, Vector3.down), out hit))
            {
                float gap = hit.distance - height / 2f;
                if (gap <= -motion.y + skinWidth)
                {
                    motion.y = -Mathf.Max(gap, 0f);
                    isGrounded = true;
                }
            }
            transform.position += motion;
        }
    }
}
