// Stand-in for FMOD's core and Studio API (FMOD, FMOD.Studio): event instances, buses and parameters keep their state; nothing is heard.
using System.Collections.Generic;
using UnityEngine;

namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_INVALID_HANDLE
    }

    public struct VECTOR
    {
        public float x;
        public float y;
        public float z;
    }

    public struct ATTRIBUTES_3D
    {
        public VECTOR position;
        public VECTOR forward;
        public VECTOR up;
    }
}

namespace FMOD.Studio
{
    public enum PLAYBACK_STATE
    {
        PLAYING,
        STOPPED
    }

    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE
    }

    /// <summary>
    /// The state behind every handle: the stand-in's "sound engine". Cleared by Engine.Reset.
    /// </summary>
    internal static class StudioState
    {
        internal class Instance
        {
            public string path;
            public bool playing;
            public bool released;
            public Dictionary<string, float> parameters = new Dictionary<string, float>();
        }

        internal static readonly Dictionary<int, Instance> instances = new Dictionary<int, Instance>();
        internal static int nextHandle = 1;

        [global::System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register()
        {
            Engine.resetHooks.Add(Clear);
        }

        internal static void Clear()
        {
            instances.Clear();
            nextHandle = 1;
        }

        internal static EventInstance Create(string path)
        {
            int handle = nextHandle++;
            instances[handle] = new Instance { path = path };
            return new EventInstance(handle);
        }
    }

    /// <summary>
    /// A handle; the default value is the never-created, invalid instance. An instance started is
    /// PLAYING until stopped. Release frees a stopped instance at once and a playing one when it stops.
    /// </summary>
    public struct EventInstance
    {
        internal int handle;

        internal EventInstance(int handle)
        {
            this.handle = handle;
        }

        private StudioState.Instance Data
        {
            get
            {
                StudioState.Instance data;
                StudioState.instances.TryGetValue(handle, out data);
                return data;
            }
        }

        public bool isValid()
        {
            return handle != 0 && StudioState.instances.ContainsKey(handle);
        }

        public RESULT start()
        {
            StudioState.Instance data = Data;
            if (data == null)
                return RESULT.ERR_INVALID_HANDLE;
            data.playing = true;
            return RESULT.OK;
        }

        public RESULT stop(STOP_MODE mode)
        {
            StudioState.Instance data = Data;
            if (data == null)
                return RESULT.ERR_INVALID_HANDLE;
            data.playing = false;
            if (data.released)
                StudioState.instances.Remove(handle);
            return RESULT.OK;
        }

        public RESULT release()
        {
            StudioState.Instance data = Data;
            if (data == null)
                return RESULT.ERR_INVALID_HANDLE;
            data.released = true;
            if (!data.playing)
                StudioState.instances.Remove(handle);
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            StudioState.Instance data = Data;
            state = data != null && data.playing ? PLAYBACK_STATE.PLAYING : PLAYBACK_STATE.STOPPED;
            return data == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            StudioState.Instance data = Data;
            if (data == null)
                return RESULT.ERR_INVALID_HANDLE;
            data.parameters[name] = value;
            return RESULT.OK;
        }

        public RESULT getParameterByName(string name, out float value)
        {
            value = 0f;
            StudioState.Instance data = Data;
            if (data == null)
                return RESULT.ERR_INVALID_HANDLE;
            data.parameters.TryGetValue(name, out value);
            return RESULT.OK;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            StudioState.Instance data = Data;
            if (data == null)
                return RESULT.ERR_INVALID_HANDLE;
            return RESULT.OK;
        }
    }

    /// <summary>
    /// A mixer bus by path. The stand-in does not know which events route to which bus, so
    /// stopAllEvents stops nothing.
    /// </summary>
    public struct Bus
    {
        internal string busPath;

        internal Bus(string path)
        {
            busPath = path;
        }

        public bool isValid()
        {
            return !string.IsNullOrEmpty(busPath);
        }

        public RESULT stopAllEvents(STOP_MODE mode)
        {
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
    }

    /// <summary>
    /// The Studio system: global parameters are taken and not kept (nothing reads them back).
    /// </summary>
    public struct System
    {
        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            return RESULT.OK;
        }
    }
}
