// Stand-in for Unity's ColorUtility (UnityEngine): colours as hexadecimal strings.
namespace UnityEngine
{
    public static class ColorUtility
    {
        // "RRGGBB", each channel clamped to 0..1 and rounded to 0..255.
        public static string ToHtmlStringRGB(Color color)
        {
            return Hex(color.r) + Hex(color.g) + Hex(color.b);
        }

        private static string Hex(float channel)
        {
            return ((int)Mathf.Round(Mathf.Clamp01(channel) * 255f)).ToString("X2");
        }
    }
}
