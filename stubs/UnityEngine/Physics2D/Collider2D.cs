// Stand-in for Unity's 2D colliders (UnityEngine): Collider2D, CircleCollider2D, BoxCollider2D.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Base of the 2D colliders. The shape follows the transform: position and offset through the
    /// transform, size through the lossy scale, boxes turn with the transform's z rotation.
    /// </summary>
    public class Collider2D : Behaviour
    {
        [SerializeField] private Vector2 m_Offset;
        [SerializeField] private bool m_IsTrigger;

        // The physics world's copy of the shape and body, refreshed once per step (or per query when
        // Physics2D.autoSyncTransforms is on).
        internal Shape2D shape;
        internal int shapeStamp = -1;
        internal Rigidbody2D body;

        public Vector2 offset
        {
            get { return m_Offset; }
            set { m_Offset = value; PhysicsWorld2D.ShapeChanged(this); }
        }

        public bool isTrigger
        {
            get { return m_IsTrigger; }
            set { m_IsTrigger = value; }
        }

        public Bounds bounds
        {
            get
            {
                Shape2D s = PhysicsWorld2D.ShapeOf(this);
                return new Bounds(new Vector3((s.minX + s.maxX) * 0.5f, (s.minY + s.maxY) * 0.5f, transform.position.z),
                    new Vector3(s.maxX - s.minX, s.maxY - s.minY, 0f));
            }
        }

        public bool OverlapPoint(Vector2 point)
        {
            return PhysicsWorld2D.ShapeOf(this).Contains(point.x, point.y);
        }

        /// <summary>Separation from another collider; this one is side A.</summary>
        public ColliderDistance2D Distance(Collider2D collider)
        {
            Shape2D.Distance(PhysicsWorld2D.ShapeOf(this), PhysicsWorld2D.ShapeOf(collider), out float dist,
                out float nx, out float ny, out _, out _, out _, out _);
            ColliderDistance2D result = new ColliderDistance2D();
            result.distance = dist;
            result.normal = new Vector2(nx, ny);
            return result;
        }

        /// <summary>The shape in world space from the transform as it is now.</summary>
        internal virtual Shape2D ComputeShape()
        {
            Vector3 c = transform.TransformPoint(new Vector3(m_Offset.x, m_Offset.y, 0f));
            return Shape2D.Circle(c.x, c.y, 0f);
        }

        protected internal override void OnStubEnable()
        {
            base.OnStubEnable();
            PhysicsWorld2D.AddCollider(this);
        }

        protected internal override void OnStubDisable()
        {
            base.OnStubDisable();
            PhysicsWorld2D.RemoveCollider(this);
        }

        protected internal override void OnStubDestroy()
        {
            base.OnStubDestroy();
            PhysicsWorld2D.RemoveCollider(this);
        }
    }

    public class CircleCollider2D : Collider2D
    {
        [SerializeField] private float m_Radius = 0.5f;

        public float radius
        {
            get { return m_Radius; }
            set { m_Radius = value; PhysicsWorld2D.ShapeChanged(this); }
        }

        internal override Shape2D ComputeShape()
        {
            Transform t = transform;
            Vector3 c = t.TransformPoint(new Vector3(offset.x, offset.y, 0f));
            Vector3 s = t.lossyScale;
            return Shape2D.Circle(c.x, c.y, m_Radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)));
        }
    }

    public class BoxCollider2D : Collider2D
    {
        [SerializeField] private Vector2 m_Size = new Vector2(1f, 1f);

        public Vector2 size
        {
            get { return m_Size; }
            set { m_Size = value; PhysicsWorld2D.ShapeChanged(this); }
        }

        internal override Shape2D ComputeShape()
        {
            Transform t = transform;
            Vector3 c = t.TransformPoint(new Vector3(offset.x, offset.y, 0f));
            Vector3 s = t.lossyScale;
            return Shape2D.Box(c.x, c.y, m_Size.x * 0.5f * s.x, m_Size.y * 0.5f * s.y, t.eulerAngles.z);
        }
    }
}
