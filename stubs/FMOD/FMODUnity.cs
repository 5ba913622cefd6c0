// Stand-in for FMOD's Unity integration (FMODUnity): RuntimeManager, RuntimeUtils, EventRefAttribute over the stand-in Studio state.
using System.Collections.Generic;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    /// <summary>
    /// Marks a string field as an FMOD event path (an inspector picker in the real integration).
    /// </summary>
    public class EventRefAttribute : PropertyAttribute
    {
    }

    public class RuntimeManager : MonoBehaviour
    {
        public static FMOD.Studio.System StudioSystem
        {
            get { return new FMOD.Studio.System(); }
        }

        /// <summary>
        /// Any non-empty path gives a valid, stopped instance (there is no bank to check against).
        /// </summary>
        public static EventInstance CreateInstance(string path)
        {
            if (string.IsNullOrEmpty(path))
                return default(EventInstance);
            return StudioState.Create(path);
        }

        /// <summary>A one-shot plays and frees itself: nothing is tracked.</summary>
        public static void PlayOneShot(string path, Vector3 position = default(Vector3))
        {
        }

        /// <summary>A one-shot plays and frees itself: nothing is tracked.</summary>
        public static void PlayOneShotAttached(string path, GameObject gameObject)
        {
        }

        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform)
        {
            if (transform != null)
                instance.set3DAttributes(RuntimeUtils.To3DAttributes(transform));
        }

        public static Bus GetBus(string path)
        {
            return new Bus(path);
        }

        /// <summary>
        /// Stand-in only: the valid instances created from an event path, oldest first (tests read
        /// their parameters and playback state).
        /// </summary>
        public static List<EventInstance> GetInstances(string path)
        {
            List<EventInstance> found = new List<EventInstance>();
            foreach (KeyValuePair<int, StudioState.Instance> pair in StudioState.instances)
            {
                if (pair.Value.path == path)
                    found.Add(new EventInstance(pair.Key));
            }
            found.Sort((a, b) => a.handle.CompareTo(b.handle));
            return found;
        }
    }

    public static class RuntimeUtils
    {
        public static VECTOR ToFMODVector(this Vector3 vec)
        {
            VECTOR v;
            v.x = vec.x;
            v.y = vec.y;
            v.z = vec.z;
            return v;
        }

        public static ATTRIBUTES_3D To3DAttributes(this Vector3 pos)
        {
            ATTRIBUTES_3D attributes = new ATTRIBUTES_3D();
            attributes.position = pos.ToFMODVector();
            attributes.forward = Vector3.forward.ToFMODVector();
            attributes.up = Vector3.up.ToFMODVector();
            return attributes;
        }

        public static ATTRIBUTES_3D To3DAttributes(this Transform transform)
        {
            ATTRIBUTES_3D attributes = new ATTRIBUTES_3D();
            attributes.position = transform.position.ToFMODVector();
            attributes.forward = transform.forward.ToFMODVector();
            attributes.up = transform.up.ToFMODVector();
            return attributes;
        }
    }
}
