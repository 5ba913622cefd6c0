// Stand-in for Unity's Graphic, MaskableGraphic, Image, RawImage and Text (UnityEngine.UI): colours, sprites and text kept, nothing drawn.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField]
        private Color m_Color = Color.white;

        [SerializeField]
        private Material m_Material;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        static Material s_DefaultMaterial;

        /// <summary>The graphic's material, or the shared default one when none is set, as Unity's.</summary>
        public virtual Material material
        {
            get { return m_Material != null ? m_Material : (s_DefaultMaterial ?? (s_DefaultMaterial = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" })); }
            set { m_Material = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField]
        private Sprite m_Sprite;

        [SerializeField]
        private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField]
        private Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }
    }

    public class Text : MaskableGraphic
    {
        // Stand-in only: raised with the component and the new text whenever text is set on an
        // active object or the object becomes active, and with null when it stops being active, so
        // the example can print what the screen shows.
        public static Action<Component, string> onTextShown;

        [SerializeField]
        private string m_Text = string.Empty;

        protected internal override void OnStubEnable()
        {
            base.OnStubEnable();
            onTextShown?.Invoke(this, m_Text);
        }

        protected internal override void OnStubDisable()
        {
            base.OnStubDisable();
            onTextShown?.Invoke(this, null);
        }

        [SerializeField]
        private int m_FontSize = 14;

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                m_Text = value ?? string.Empty;
                if (onTextShown != null && gameObject.activeInHierarchy)
                {
                    onTextShown(this, m_Text);
                }
            }
        }

        // An estimate, as no font is measured: half the font size for each character.
        public virtual float preferredWidth
        {
            get { return m_Text.Length * m_FontSize * 0.5f; }
        }
    }
}
