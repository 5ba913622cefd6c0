using System;
using System.Collections.Generic;
using System.Reflection;
using Rewired;
using Rewired.Dev;
using UnityEngine;
using static SceneKit;

/// <summary>
/// The scene's Rewired input manager and the configuration the Rewired editor keeps in it: the
/// actions, map categories and players that src/RewiredConsts names (the file the editor generates
/// from this configuration), and the default keys of the keyboard maps.
/// </summary>
public static partial class GameScene
{
    /// <summary>
    /// The default keys, by map category name and action name. Keyboard One is the left hand (WASD),
    /// Keyboard Two the right (arrows); the UI map holds the keys that every keyboard player navigates
    /// menus with. The UI actions of each keyboard reuse its game keys, as SettingsManager expects
    /// (UITabRight = Swipe, UIRestore = Throw). UISelect opens the instructions in play
    /// (RewiredController).
    /// </summary>
    static readonly (string category, string action, KeyCode key, Pole pole)[] defaultKeys =
    {
        ("KeyboardOne", "Move Horizontal", KeyCode.D, Pole.Positive),
        ("KeyboardOne", "Move Horizontal", KeyCode.A, Pole.Negative),
        ("KeyboardOne", "Move Vertical", KeyCode.W, Pole.Positive),
        ("KeyboardOne", "Move Vertical", KeyCode.S, Pole.Negative),
        ("KeyboardOne", "Dash", KeyCode.Space, Pole.Positive),
        ("KeyboardOne", "Swipe", KeyCode.F, Pole.Positive),
        ("KeyboardOne", "Throw", KeyCode.G, Pole.Positive),
        ("KeyboardOne", "Back", KeyCode.Q, Pole.Positive),
        ("KeyboardOne", "Start", KeyCode.Escape, Pole.Positive),
        ("KeyboardOne", "UISelect", KeyCode.Tab, Pole.Positive),
        ("KeyboardOne", "UIHorizontal", KeyCode.D, Pole.Positive),
        ("KeyboardOne", "UIHorizontal", KeyCode.A, Pole.Negative),
        ("KeyboardOne", "UIVertical", KeyCode.W, Pole.Positive),
        ("KeyboardOne", "UIVertical", KeyCode.S, Pole.Negative),
        ("KeyboardOne", "UISubmit", KeyCode.Space, Pole.Positive),
        ("KeyboardOne", "UICancel", KeyCode.Q, Pole.Positive),
        ("KeyboardOne", "UITabLeft", KeyCode.R, Pole.Positive),
        ("KeyboardOne", "UITabRight", KeyCode.F, Pole.Positive),
        ("KeyboardOne", "UIRestore", KeyCode.G, Pole.Positive),

        ("KeyboardTwo", "Move Horizontal", KeyCode.RightArrow, Pole.Positive),
        ("KeyboardTwo", "Move Horizontal", KeyCode.LeftArrow, Pole.Negative),
        ("KeyboardTwo", "Move Vertical", KeyCode.UpArrow, Pole.Positive),
        ("KeyboardTwo", "Move Vertical", KeyCode.DownArrow, Pole.Negative),
        ("KeyboardTwo", "Dash", KeyCode.RightShift, Pole.Positive),
        ("KeyboardTwo", "Swipe", KeyCode.Period, Pole.Positive),
        ("KeyboardTwo", "Throw", KeyCode.Slash, Pole.Positive),
        ("KeyboardTwo", "Back", KeyCode.Backspace, Pole.Positive),
        ("KeyboardTwo", "Start", KeyCode.Return, Pole.Positive),
        ("KeyboardTwo", "UISelect", KeyCode.RightControl, Pole.Positive),
        ("KeyboardTwo", "UIHorizontal", KeyCode.RightArrow, Pole.Positive),
        ("KeyboardTwo", "UIHorizontal", KeyCode.LeftArrow, Pole.Negative),
        ("KeyboardTwo", "UIVertical", KeyCode.UpArrow, Pole.Positive),
        ("KeyboardTwo", "UIVertical", KeyCode.DownArrow, Pole.Negative),
        ("KeyboardTwo", "UISubmit", KeyCode.RightShift, Pole.Positive),
        ("KeyboardTwo", "UICancel", KeyCode.Backspace, Pole.Positive),
        ("KeyboardTwo", "UITabLeft", KeyCode.Comma, Pole.Positive),
        ("KeyboardTwo", "UITabRight", KeyCode.Period, Pole.Positive),
        ("KeyboardTwo", "UIRestore", KeyCode.Slash, Pole.Positive),

        ("UI", "UIHorizontal", KeyCode.RightArrow, Pole.Positive),
        ("UI", "UIHorizontal", KeyCode.LeftArrow, Pole.Negative),
        ("UI", "UIVertical", KeyCode.UpArrow, Pole.Positive),
        ("UI", "UIVertical", KeyCode.DownArrow, Pole.Negative),
        ("UI", "UISubmit", KeyCode.Return, Pole.Positive),
    };

    /// <summary>
    /// The input manager, filled from RewiredConsts through its public const int fields: an action's
    /// name is its ActionIdFieldInfo.friendlyName. The categories KeyboardOne, KeyboardTwo and UI get
    /// keyboard maps of the default keys. Every player but System holds them all by default; the
    /// lowest non-System player starts with the keyboard and its maps enabled, the others with only
    /// the UI map enabled, as the lobby enables a keyboard map for the player that claims it
    /// (UILobbyPlayer.AssignInputDevice). The manager reads it when the scene wakes.
    /// </summary>
    static void BuildInput()
    {
        var rewired = Obj("Rewired Input Manager", Root.transform);
        var manager = Add<InputManager>(rewired);

        foreach (FieldInfo field in ConstIntFields(typeof(RewiredConsts.Action)))
        {
            ActionIdFieldInfo info = field.GetCustomAttribute<ActionIdFieldInfo>();
            manager.actions.Add(new InputManager.ActionData
            {
                id = (int)field.GetRawConstantValue(),
                name = info != null && info.friendlyName != null ? info.friendlyName : field.Name
            });
        }

        int keyboardPlayerId = int.MaxValue;
        foreach (FieldInfo field in ConstIntFields(typeof(RewiredConsts.Player)))
        {
            int id = (int)field.GetRawConstantValue();
            manager.players.Add(new InputManager.PlayerData { id = id });
            if (id != InputManager.SystemPlayerId && id < keyboardPlayerId) keyboardPlayerId = id;
        }
        manager.players.Sort((a, b) => a.id.CompareTo(b.id));

        foreach (FieldInfo field in ConstIntFields(typeof(RewiredConsts.Category)))
        {
            var map = new InputManager.KeyboardMapData { categoryId = (int)field.GetRawConstantValue() };
            foreach (var entry in defaultKeys)
            {
                if (entry.category != field.Name) continue;
                InputManager.ActionData action = manager.actions.Find(a => a.name == entry.action);
                if (action == null) continue;
                map.keys.Add(new InputManager.KeyData { actionId = action.id, keyCode = entry.key, axisContribution = entry.pole });
            }
            if (map.keys.Count > 0) manager.keyboardMaps.Add(map);
        }

        foreach (InputManager.PlayerData player in manager.players)
        {
            player.assignKeyboardOnStart = player.id == keyboardPlayerId;
            if (player.id == InputManager.SystemPlayerId) continue;
            foreach (InputManager.KeyboardMapData map in manager.keyboardMaps)
            {
                bool enabled = player.assignKeyboardOnStart || map.categoryId == RewiredConsts.Category.UI;
                player.defaultKeyboardMaps.Add(new InputManager.DefaultMapData { categoryId = map.categoryId, enabled = enabled });
            }
        }
    }

    static IEnumerable<FieldInfo> ConstIntFields(Type type)
    {
        foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
        {
            if (field.IsLiteral && field.FieldType == typeof(int)) yield return field;
        }
    }
}
