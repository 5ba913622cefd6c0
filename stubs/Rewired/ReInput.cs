// Stand-in for Rewired's ReInput (Rewired): the players, the action names, the connected controllers and their connection events.
using System;
using System.Collections.Generic;

namespace Rewired
{
    /// <summary>
    /// Ready once the scene's InputManager has woken: it then holds the players, actions and
    /// default maps of that manager. Joysticks arrive through Rewired.InputDevice.
    /// </summary>
    public static class ReInput
    {
        public static readonly PlayerHelper players = new PlayerHelper();
        public static readonly MappingHelper mapping = new MappingHelper();
        public static readonly ControllerHelper controllers = new ControllerHelper();
        public static readonly ConfigHelper configuration = new ConfigHelper();

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        internal static InputManager manager;

        /// <summary>
        /// Builds the players and the action table from the manager's data; players get their default
        /// keyboard maps, and those marked so get the keyboard.
        /// </summary>
        internal static void Initialize(InputManager inputManager)
        {
            Clear();
            manager = inputManager;

            if (inputManager.actions != null)
            {
                foreach (InputManager.ActionData action in inputManager.actions)
                {
                    if (action.name != null && !mapping.actionIds.ContainsKey(action.name)) mapping.actionIds.Add(action.name, action.id);
                }
            }

            if (inputManager.players != null)
            {
                foreach (InputManager.PlayerData data in inputManager.players)
                {
                    Player player = new Player(data.id);
                    player.controllers.hasKeyboard = data.assignKeyboardOnStart;
                    if (data.id != InputManager.SystemPlayerId) player.controllers.maps.AddDefaultKeyboardMaps();
                    players.all.Add(player);
                    if (data.id != InputManager.SystemPlayerId) players.list.Add(player);
                }
            }
            configuration.useXInput = inputManager.useXInput;
        }

        internal static void Shutdown(InputManager inputManager)
        {
            if (manager == inputManager) Clear();
        }

        /// <summary>
        /// Forgets the players, actions, joysticks and event handlers (Engine.Reset, or the manager
        /// destroyed).
        /// </summary>
        internal static void Clear()
        {
            manager = null;
            players.all.Clear();
            players.list.Clear();
            mapping.actionIds.Clear();
            controllers.joysticks.Clear();
            controllers.anyButtonDown = false;
            configuration.useXInput = true;
            ControllerConnectedEvent = null;
            ControllerDisconnectedEvent = null;
        }

        internal static void ConnectJoystick(Joystick joystick, Player player)
        {
            controllers.joysticks.Add(joystick);
            if (player != null) player.controllers.AddJoystick(joystick);
            ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(joystick));
        }

        internal static void DisconnectJoystick(Joystick joystick)
        {
            ControllerStatusChangedEventArgs args = new ControllerStatusChangedEventArgs(joystick);
            foreach (Player player in players.all) player.controllers.RemoveJoystick(joystick);
            controllers.joysticks.Remove(joystick);
            ControllerDisconnectedEvent?.Invoke(args);
        }

        public sealed class PlayerHelper
        {
            internal readonly List<Player> all = new List<Player>();
            internal readonly List<Player> list = new List<Player>();

            /// <summary>
            /// The players without the System player.
            /// </summary>
            public int playerCount
            {
                get { return list.Count; }
            }

            public IList<Player> Players
            {
                get { return list.AsReadOnly(); }
            }

            public Player GetPlayer(int playerId)
            {
                foreach (Player player in all)
                {
                    if (player.id == playerId) return player;
                }
                return null;
            }
        }

        public sealed class MappingHelper
        {
            internal readonly Dictionary<string, int> actionIds = new Dictionary<string, int>();

            /// <summary>
            /// The id of the action with that name, or -1.
            /// </summary>
            public int GetActionId(string actionName)
            {
                int id;
                return actionName != null && actionIds.TryGetValue(actionName, out id) ? id : -1;
            }
        }

        public sealed class ControllerHelper
        {
            internal readonly List<Joystick> joysticks = new List<Joystick>();
            internal bool anyButtonDown;

            public int joystickCount
            {
                get { return joysticks.Count; }
            }

            /// <summary>
            /// True on a frame where a key or a controller button went down.
            /// </summary>
            public bool GetAnyButtonDown()
            {
                return anyButtonDown;
            }
        }

        public sealed class ConfigHelper
        {
            public bool useXInput { get; set; } = true;
        }
    }
}
