// Stand-in for the Unity engine (UnityEngine): physics components as plain values; nothing is simulated,
// the host delivers the physics messages. Not Unity's code: a plain replacement written from the project's calls.
namespace UnityEngine
{
    public enum PrimitiveType
    {
        Sphere,
        Cube
    }

    public enum RigidbodyInterpolation
    {
        None,
        Interpolate
    }

    public enum CollisionDetectionMode
    {
        Discrete,
        ContinuousDynamic
    }

    public class Collider : Component
    {
        public bool isTrigger { get; set; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }
    }

    public class MeshCollider : Collider
    {
        private Mesh m_SharedMesh;

        public bool convex { get; set; }

        // Takes the mesh of the object's MeshFilter until one is given
        public Mesh sharedMesh
        {
            get { return m_SharedMesh ?? GetComponent<MeshFilter>()?.sharedMesh; }
            set { m_SharedMesh = value; }
        }
    }

    public class Rigidbody : Component
    {
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
    }
}
