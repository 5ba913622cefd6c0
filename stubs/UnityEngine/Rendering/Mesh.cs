// Stand-in for Unity's Mesh and MeshFilter (UnityEngine): a mesh keeps only its triangles (the tests read them back); nothing drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        public Mesh()
        {
        }

        public int[] triangles { get; set; }

        public void Clear()
        {
        }

        public void SetVertices(List<Vector3> inVertices)
        {
        }

        public void SetUVs(int channel, List<Vector2> uvs)
        {
        }

        public void RecalculateNormals()
        {
        }

        public void RecalculateBounds()
        {
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField]
        private Mesh m_Mesh;

        public Mesh mesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }
    }
}
