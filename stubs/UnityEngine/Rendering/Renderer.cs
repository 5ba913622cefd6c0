// Stand-in for Unity's Renderer and MeshRenderer (UnityEngine) and ShadowCastingMode (UnityEngine.Rendering): state only, nothing drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Only On is defined in this stub; Unity's ShadowCastingMode also has Off, TwoSided and
    /// ShadowsOnly.
    /// </summary>
    public enum ShadowCastingMode
    {
        On = 1
    }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField]
        private bool m_Enabled = true;
        [SerializeField]
        private Material[] m_Materials = new Material[0];
        [SerializeField]
        private bool m_ReceiveShadows = true;
        [SerializeField]
        private Rendering.ShadowCastingMode m_ShadowCastingMode = Rendering.ShadowCastingMode.On;

        // Materials this renderer made (or was given through .material), so they are not copied again.
        [NonSerialized]
        private HashSet<Material> ownMaterials;
        [NonSerialized]
        private ShaderProperties propertyBlock;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public bool receiveShadows
        {
            get { return m_ReceiveShadows; }
            set { m_ReceiveShadows = value; }
        }

        public Rendering.ShadowCastingMode shadowCastingMode
        {
            get { return m_ShadowCastingMode; }
            set { m_ShadowCastingMode = value; }
        }

        // A box the size of the object's world scale around its position (meshes are taken as unit size).
        public Bounds bounds
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
            }
        }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { SetSlot0(value); }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        // As in Unity, reading .material gives this renderer its own copy, named "<name> (Instance)".
        // A renderer without any material gets a blank one (the stand-in has no art).
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0)
                {
                    Material blank = new Material((Shader)null);
                    blank.name = "Default-Material";
                    m_Materials = new Material[] { blank };
                }
                InstanceMaterials();
                return m_Materials[0];
            }
            set
            {
                SetSlot0(value);
                if (value != null)
                {
                    OwnMaterials().Add(value);
                }
            }
        }

        public Material[] materials
        {
            get
            {
                InstanceMaterials();
                return (Material[])m_Materials.Clone();
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
            {
                propertyBlock = null;
                return;
            }
            if (propertyBlock == null)
            {
                propertyBlock = new ShaderProperties();
            }
            properties.properties.CopyTo(propertyBlock);
        }

        private HashSet<Material> OwnMaterials()
        {
            if (ownMaterials == null)
            {
                ownMaterials = new HashSet<Material>();
            }
            return ownMaterials;
        }

        private void SetSlot0(Material value)
        {
            if (m_Materials.Length == 0)
            {
                m_Materials = new Material[1];
            }
            m_Materials[0] = value;
        }

        private void InstanceMaterials()
        {
            for (int i = 0; i < m_Materials.Length; i++)
            {
                Material m = m_Materials[i];
                if (m == null || OwnMaterials().Contains(m))
                {
                    continue;
                }
                Material copy = new Material(m);
                copy.name = m.name + " (Instance)";
                OwnMaterials().Add(copy);
                m_Materials[i] = copy;
            }
        }
    }

    /// <summary>
    /// Adds nothing in this stub; Unity's MeshRenderer has members of its own, such as
    /// additionalVertexStreams.
    /// </summary>
    public class MeshRenderer : Renderer
    {
    }
}
