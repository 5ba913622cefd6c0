// Stand-in for Unity's LayerMask (UnityEngine): layer bits and the layer name table the scene fills.
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] s_Names = new string[32];

        int m_Mask;

        static LayerMask()
        {
            ResetNames();
        }

        public int value
        {
            get { return m_Mask; }
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        // Stand-in extra: the scene names its layers (Unity reads them from the project settings).
        public static void SetLayerName(int layer, string name)
        {
            s_Names[layer] = name;
        }

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < 32; i++)
            {
                if (s_Names[i] == layerName)
                {
                    return i;
                }
            }
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }

        // Back to Unity's built-in layers (Engine.Reset).
        internal static void ResetNames()
        {
            Array.Clear(s_Names, 0, 32);
            s_Names[0] = "Default";
            s_Names[1] = "TransparentFX";
            s_Names[2] = "Ignore Raycast";
            s_Names[4] = "Water";
            s_Names[5] = "UI";
        }
    }
}
