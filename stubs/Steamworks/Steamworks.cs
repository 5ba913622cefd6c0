// Stand-in for Steamworks.NET (Steamworks): DLC ownership (never owned unless a test sets it), achievements kept in memory, the overlay callback.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }
    }

    public static class SteamAPI
    {
        private static readonly List<Action> pendingCallbacks = new List<Action>();

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register()
        {
            Engine.resetHooks.Add(() =>
            {
                pendingCallbacks.Clear();
                SteamApps.Clear();
                SteamUserStats.Clear();
                CallbackRegistry.Clear();
            });
        }

        /// <summary>Delivers the callbacks posted since the last call, in order.</summary>
        public static void RunCallbacks()
        {
            Action[] pending = pendingCallbacks.ToArray();
            pendingCallbacks.Clear();
            foreach (Action callback in pending)
                callback();
        }

        /// <summary>
        /// Stand-in only: queue a callback (e.g. a GameOverlayActivated_t) for the next RunCallbacks.
        /// </summary>
        public static void PostCallback<T>(T data)
        {
            pendingCallbacks.Add(() => CallbackRegistry.Dispatch(data));
        }
    }

    public static class SteamApps
    {
        private static readonly HashSet<uint> ownedDlcs = new HashSet<uint>();

        /// <summary>Not owned, unless a test's own call to SetDlcOwned said so.</summary>
        public static bool BIsDlcInstalled(AppId_t appID)
        {
            return ownedDlcs.Contains(appID.m_AppId);
        }

        /// <summary>Stand-in only, for tests: set the ownership of one DLC. Engine.Reset forgets it.</summary>
        public static void SetDlcOwned(uint appId, bool owned)
        {
            if (owned)
                ownedDlcs.Add(appId);
            else
                ownedDlcs.Remove(appId);
        }

        internal static void Clear()
        {
            ownedDlcs.Clear();
        }
    }

    public static class SteamUserStats
    {
        private static readonly Dictionary<string, bool> achievements = new Dictionary<string, bool>();

        public static bool SetAchievement(string pchName)
        {
            achievements[pchName] = true;
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            achievements.TryGetValue(pchName, out pbAchieved);
            return true;
        }

        public static bool ClearAchievement(string pchName)
        {
            achievements.Remove(pchName);
            return true;
        }

        /// <summary>Achievements are already kept in memory: nothing to upload.</summary>
        public static bool StoreStats()
        {
            return true;
        }

        internal static void Clear()
        {
            achievements.Clear();
        }
    }

    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }

    internal static class CallbackRegistry
    {
        private static readonly List<object> callbacks = new List<object>();

        internal static void Add(object callback)
        {
            callbacks.Add(callback);
        }

        internal static void Dispatch<T>(T data)
        {
            foreach (object callback in callbacks.ToArray())
            {
                Callback<T> typed = callback as Callback<T>;
                if (typed != null)
                    typed.Invoke(data);
            }
        }

        internal static void Clear()
        {
            callbacks.Clear();
        }
    }

    /// <summary>
    /// A registered handler for one callback type, called from SteamAPI.RunCallbacks.
    /// </summary>
    public sealed class Callback<T>
    {
        private Action<T> func;

        private Callback(Action<T> func)
        {
            this.func = func;
        }

        public static Callback<T> Create(Action<T> func)
        {
            Callback<T> callback = new Callback<T>(func);
            CallbackRegistry.Add(callback);
            return callback;
        }

        internal void Invoke(T data)
        {
            if (func != null)
                func(data);
        }
    }
}
