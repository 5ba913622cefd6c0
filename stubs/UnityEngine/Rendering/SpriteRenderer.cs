// Stand-in for Unity's SpriteRenderer (UnityEngine): keeps its colour, nothing drawn.
namespace UnityEngine
{
    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField]
        private Color m_Color = Color.white;

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }
    }
}
