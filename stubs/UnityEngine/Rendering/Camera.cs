// Stand-in for Unity's Camera (UnityEngine): perspective projection of world points to viewport and screen; nothing drawn.

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [SerializeField]
        private float m_FieldOfView = 60f;
        [SerializeField]
        private int m_CullingMask = -1;

        // Vertical field of view in degrees.
        public float fieldOfView
        {
            get { return m_FieldOfView; }
            set { m_FieldOfView = value; }
        }

        public float aspect
        {
            get { return (float)pixelWidth / pixelHeight; }
        }

        public int cullingMask
        {
            get { return m_CullingMask; }
            set { m_CullingMask = value; }
        }

        // The camera covers the whole screen.
        public int pixelWidth
        {
            get { return Screen.width; }
        }

        public int pixelHeight
        {
            get { return Screen.height; }
        }

        public int scaledPixelWidth
        {
            get { return Screen.width; }
        }

        public int scaledPixelHeight
        {
            get { return Screen.height; }
        }

        public void SetReplacementShader(Shader shader, string replacementTag)
        {
        }

        // Viewport (0,0) is the bottom left and (1,1) the top right; z is the distance in front of the
        // camera along its forward axis (+Z of its rotation).
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 d = position - transform.position;
            float x = Vector3.Dot(d, transform.right);
            float y = Vector3.Dot(d, transform.up);
            float z = Vector3.Dot(d, transform.forward);
            float tanHalf = Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
            float vx = 0.5f + 0.5f * x / (z * tanHalf * aspect);
            float vy = 0.5f + 0.5f * y / (z * tanHalf);
            return new Vector3(vx, vy, z);
        }

        // Pixels from the bottom left of the screen; z as in WorldToViewportPoint.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
    }
}
