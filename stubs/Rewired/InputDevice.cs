// Stand-in only (no Rewired counterpart): the scripted input device that presses buttons, moves axes, presses keys and plugs joysticks in and out on time.
//
// Script format (InputDevice.Load): one event per line; times are seconds of unscaled game time
// (Time.unscaledTime) since the engine started; blank lines and text after '#' are ignored; an
// action name with spaces is written in double quotes ("Move Horizontal").
//   <time> <player> press <action> [seconds]          button held for seconds (default 0.1)
//   <time> <player> hold <action> <seconds>           the same, the length written out
//   <time> <player> axis <action> <value> <seconds>   axis action at value (-1..1) for seconds
//   <time> key <KeyCode> [seconds]                    keyboard key (KeyCode name) held (default 0.1)
//   <time> <player> connect                           a new joystick, assigned to that player
//   <time> disconnect <joystickId>                    that joystick unplugged
// Any event line may end in "every <interval> until <time>": the event again each interval, up to
// that time.
// Example:
//   1.0 0 press Dash
//   2.0 0 axis "Move Horizontal" 1 0.5
//   3.0 key Escape
//   4.0 1 connect        # first joystick: id 0
//   9.0 disconnect 0
//
// A player's press and axis events count only while that player has a controller (the keyboard,
// or a joystick): they stand for what its controllers produce. Keys count for every player that
// has the keyboard, through its enabled keyboard maps, and answer UnityEngine.Input too. An event
// lasts at least one frame. Joysticks are numbered 0, 1, 2... in the order they connect.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

namespace Rewired
{
    public static class InputDevice
    {
        private enum Kind
        {
            Button,
            Axis,
            Key,
            Connect,
            Disconnect
        }

        private sealed class ScriptEvent
        {
            public Kind kind;
            public int player;
            public string action;
            public float value;
            public KeyCode key;
            public int joystickId;
            public float at;
            public float duration;
            public bool begun;
            public bool active;
            public bool firstFrame;
            public bool warned;
        }

        private static readonly List<ScriptEvent> events = new List<ScriptEvent>();
        private static int nextJoystickId;

        [ModuleInitializer]
        internal static void Register()
        {
            Engine.frameStartHooks.Add(OnFrameStart);
            Engine.resetHooks.Add(Reset);
        }

        public static void Press(int player, string action, float at, float duration = 0.1f)
        {
            events.Add(new ScriptEvent { kind = Kind.Button, player = player, action = action, at = at, duration = duration });
        }

        public static void Axis(int player, string action, float value, float at, float duration)
        {
            events.Add(new ScriptEvent { kind = Kind.Axis, player = player, action = action, value = value, at = at, duration = duration });
        }

        public static void Key(KeyCode key, float at, float duration = 0.1f)
        {
            events.Add(new ScriptEvent { kind = Kind.Key, key = key, at = at, duration = duration });
        }

        public static void ConnectJoystick(int player, float at)
        {
            events.Add(new ScriptEvent { kind = Kind.Connect, player = player, at = at });
        }

        public static void DisconnectJoystick(int joystickId, float at)
        {
            events.Add(new ScriptEvent { kind = Kind.Disconnect, joystickId = joystickId, at = at });
        }

        /// <summary>
        /// Adds the events of a script file (format at the top of this file).
        /// </summary>
        public static void Load(string path)
        {
            string[] lines = File.ReadAllLines(path);
            for (int i = 0; i < lines.Length; i++)
            {
                try
                {
                    ParseLine(lines[i]);
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
                {
                    throw new FormatException(path + ":" + (i + 1) + ": " + e.Message + " in \"" + lines[i].Trim() + "\"");
                }
            }
        }

        private static void ParseLine(string line)
        {
            List<string> t = Tokenize(line);
            if (t.Count == 0) return;
            int every = t.IndexOf("every");
            if (every < 0)
            {
                ParseEvent(t);
                return;
            }
            decimal step = decimal.Parse(t[every + 1], CultureInfo.InvariantCulture);
            decimal until = decimal.Parse(t[every + 3], CultureInfo.InvariantCulture);
            List<string> e = t.GetRange(0, every);
            for (decimal at = decimal.Parse(t[0], CultureInfo.InvariantCulture); at <= until; at += step)
            {
                e[0] = at.ToString(CultureInfo.InvariantCulture);
                ParseEvent(e);
            }
        }

        private static void ParseEvent(List<string> t)
        {
            if (t.Count < 2) throw new FormatException("too few fields");

            float at = ParseFloat(t[0]);
            if (t[1] == "key")
            {
                KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), t[2]);
                Key(key, at, t.Count > 3 ? ParseFloat(t[3]) : 0.1f);
                return;
            }
            if (t[1] == "disconnect")
            {
                DisconnectJoystick(int.Parse(t[2], CultureInfo.InvariantCulture), at);
                return;
            }

            int player = int.Parse(t[1], CultureInfo.InvariantCulture);
            switch (t[2])
            {
                case "press":
                    Press(player, t[3], at, t.Count > 4 ? ParseFloat(t[4]) : 0.1f);
                    break;
                case "hold":
                    Press(player, t[3], at, ParseFloat(t[4]));
                    break;
                case "axis":
                    Axis(player, t[3], ParseFloat(t[4]), at, ParseFloat(t[5]));
                    break;
                case "connect":
                    ConnectJoystick(player, at);
                    break;
                default:
                    throw new FormatException("unknown event \"" + t[2] + "\"");
            }
        }

        private static float ParseFloat(string s)
        {
            return float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Splits on white space; double quotes group words; '#' outside quotes starts a comment.
        /// </summary>
        private static List<string> Tokenize(string line)
        {
            List<string> tokens = new List<string>();
            StringBuilder current = null;
            bool quoted = false;
            foreach (char c in line)
            {
                if (quoted)
                {
                    if (c == '"') quoted = false;
                    else current.Append(c);
                }
                else if (c == '"')
                {
                    quoted = true;
                    if (current == null) current = new StringBuilder();
                }
                else if (c == '#')
                {
                    break;
                }
                else if (char.IsWhiteSpace(c))
                {
                    if (current != null) tokens.Add(current.ToString());
                    current = null;
                }
                else
                {
                    if (current == null) current = new StringBuilder();
                    current.Append(c);
                }
            }
            if (quoted) throw new FormatException("unclosed quote");
            if (current != null) tokens.Add(current.ToString());
            return tokens;
        }

        private static void Reset()
        {
            events.Clear();
            nextJoystickId = 0;
            ReInput.Clear();
            UnityEngine.Input.Clear();
        }

        /// <summary>
        /// Plays the script for the frame that starts now: joysticks come and go, then the keys and
        /// every player's actions take this frame's values.
        /// </summary>
        private static void OnFrameStart()
        {
            float now = Time.unscaledTime;
            bool ready = ReInput.manager != null;

            // Controllers first, in time order, so that presses at the same moment already count.
            List<ScriptEvent> due = events.FindAll(e => (e.kind == Kind.Connect || e.kind == Kind.Disconnect) && e.at <= now);
            if (ready && due.Count > 0)
            {
                due.Sort((a, b) => a.at.CompareTo(b.at));
                foreach (ScriptEvent e in due)
                {
                    events.Remove(e);
                    if (e.kind == Kind.Connect)
                    {
                        Joystick joystick = new Joystick(nextJoystickId++);
                        ReInput.ConnectJoystick(joystick, ReInput.players.GetPlayer(e.player));
                    }
                    else
                    {
                        Joystick joystick = ReInput.controllers.joysticks.Find(j => j.id == e.joystickId);
                        if (joystick != null) ReInput.DisconnectJoystick(joystick);
                    }
                }
            }

            // Which timed events hold this frame. Each lasts at least its first frame.
            List<KeyCode> keys = new List<KeyCode>();
            bool anyButtonDown = false;
            for (int i = events.Count - 1; i >= 0; i--)
            {
                ScriptEvent e = events[i];
                if (e.kind == Kind.Connect || e.kind == Kind.Disconnect) continue;
                e.firstFrame = false;
                if (now < e.at)
                {
                    e.active = false;
                }
                else if (!e.begun)
                {
                    e.begun = true;
                    e.active = true;
                    e.firstFrame = true;
                }
                else
                {
                    e.active = now < e.at + e.duration;
                }

                if (e.begun && !e.active)
                {
                    events.RemoveAt(i);
                    continue;
                }
                if (e.active && e.kind == Kind.Key) keys.Add(e.key);
            }

            UnityEngine.Input.SetHeldKeys(keys);
            anyButtonDown = UnityEngine.Input.AnyKeyWentDown();

            if (!ready)
            {
                ReInput.controllers.anyButtonDown = anyButtonDown;
                return;
            }

            foreach (Player player in ReInput.players.all)
            {
                Dictionary<int, float> values = new Dictionary<int, float>();
                bool hasController = player.controllers.hasKeyboard || player.controllers.joystickCount > 0;

                if (hasController)
                {
                    foreach (ScriptEvent e in events)
                    {
                        if (!e.active || e.player != player.id || (e.kind != Kind.Button && e.kind != Kind.Axis)) continue;
                        int actionId = ReInput.mapping.GetActionId(e.action);
                        if (actionId < 0)
                        {
                            if (!e.warned) Debug.LogWarning("InputDevice: no action named \"" + e.action + "\"");
                            e.warned = true;
                            continue;
                        }
                        Merge(values, actionId, e.kind == Kind.Button ? 1f : e.value);
                        if (e.kind == Kind.Button && e.firstFrame) anyButtonDown = true;
                    }
                }

                if (player.controllers.hasKeyboard)
                {
                    // Per action: is a key of its positive pole held, is one of its negative pole held.
                    Dictionary<int, int> poles = new Dictionary<int, int>();
                    foreach (ControllerMap map in player.controllers.maps.EnabledMaps(ControllerType.Keyboard))
                    {
                        foreach (ActionElementMap aem in map.AllMaps)
                        {
                            if (aem.keyCode == KeyCode.None || !UnityEngine.Input.GetKey(aem.keyCode)) continue;
                            int bits;
                            poles.TryGetValue(aem.actionId, out bits);
                            poles[aem.actionId] = bits | (aem.axisContribution == Pole.Positive ? 1 : 2);
                        }
                    }
                    foreach (KeyValuePair<int, int> pair in poles)
                    {
                        Merge(values, pair.Key, ((pair.Value & 1) != 0 ? 1f : 0f) - ((pair.Value & 2) != 0 ? 1f : 0f));
                    }
                }

                player.SetFrameValues(values, now);
            }

            ReInput.controllers.anyButtonDown = anyButtonDown;
        }

        /// <summary>
        /// Several sources of one action: the one farthest from 0 wins.
        /// </summary>
        private static void Merge(Dictionary<int, float> values, int actionId, float value)
        {
            float old;
            if (!values.TryGetValue(actionId, out old) || Math.Abs(value) > Math.Abs(old))
            {
                values[actionId] = Math.Clamp(value, -1f, 1f);
            }
        }
    }
}
