// Stand-in for Rewired's InputManager (Rewired): the scene component holding the input configuration (actions, players, default keyboard maps).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    /// <summary>
    /// The configuration that the Rewired editor keeps in the scene, as plain data; the scene fills it.
    /// ReInput reads it when this component wakes and is ready from then on. Joysticks get a generated
    /// map (see Player.MapHelper.AddDefaultJoystickMaps); keyboards get the maps listed here.
    /// </summary>
    public class InputManager : MonoBehaviour
    {
        public const int SystemPlayerId = 9999999;

        [Serializable]
        public class ActionData
        {
            public int id;
            public string name;
        }

        [Serializable]
        public class PlayerData
        {
            public int id;
            /// <summary>
            /// The player starts with the keyboard assigned (controllers.hasKeyboard).
            /// </summary>
            public bool assignKeyboardOnStart;
            /// <summary>
            /// The keyboard maps the player holds by default, and whether each starts enabled.
            /// </summary>
            public List<DefaultMapData> defaultKeyboardMaps = new List<DefaultMapData>();
        }

        [Serializable]
        public class DefaultMapData
        {
            public int categoryId;
            public bool enabled;
        }

        [Serializable]
        public class KeyData
        {
            public int actionId;
            public KeyCode keyCode;
            public Pole axisContribution;
        }

        /// <summary>
        /// The keyboard map of one map category; a player holds a copy where its defaultKeyboardMaps
        /// name the category.
        /// </summary>
        [Serializable]
        public class KeyboardMapData
        {
            public int categoryId;
            public List<KeyData> keys = new List<KeyData>();
        }

        public bool useXInput = true;
        public List<ActionData> actions = new List<ActionData>();
        public List<PlayerData> players = new List<PlayerData>();
        public List<KeyboardMapData> keyboardMaps = new List<KeyboardMapData>();

        void Awake()
        {
            ReInput.Initialize(this);
        }

        void OnDestroy()
        {
            ReInput.Shutdown(this);
        }
    }
}
