// Stand-in for Unity's Input (UnityEngine): keyboard keys held and pressed this frame, fed by Rewired.InputDevice.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static HashSet<KeyCode> heldLastFrame = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return held.Contains(key) && !heldLastFrame.Contains(key);
        }

        /// <summary>
        /// Stand-in only: true when some key went down this frame (Rewired's keyboard reads it).
        /// </summary>
        internal static bool AnyKeyWentDown()
        {
            foreach (KeyCode key in held)
            {
                if (!heldLastFrame.Contains(key)) return true;
            }
            return false;
        }

        /// <summary>
        /// Stand-in only: the keys held in the frame that starts now. Called once a frame by the device.
        /// </summary>
        internal static void SetHeldKeys(IEnumerable<KeyCode> keys)
        {
            HashSet<KeyCode> last = heldLastFrame;
            heldLastFrame = held;
            last.Clear();
            foreach (KeyCode key in keys) last.Add(key);
            held = last;
        }

        internal static void Clear()
        {
            held.Clear();
            heldLastFrame.Clear();
        }
    }
}
