// Stand-in for Unity's 2D physics result types (UnityEngine): RaycastHit2D, Collision2D, ContactPoint2D, ColliderDistance2D.

namespace UnityEngine
{
    /// <summary>
    /// One hit of a ray or shape cast; converts to true when something was hit.
    /// </summary>
    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public Vector2 centroid { get; internal set; }
        public float distance { get; internal set; }

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.collider != null;
        }
    }

    /// <summary>
    /// A point where two colliders touch.
    /// </summary>
    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
    }

    /// <summary>
    /// What a collision message receives: the other side's collider and object, and the contacts.
    /// </summary>
    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
        public ContactPoint2D[] contacts { get; internal set; }
    }

    /// <summary>
    /// Separation or overlap of two colliders: distance is negative when they overlap; the normal
    /// points from the other collider toward the one asked.
    /// </summary>
    public struct ColliderDistance2D
    {
        public float distance { get; internal set; }
        public Vector2 normal { get; internal set; }
    }
}
