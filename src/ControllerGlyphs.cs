/*
 * Holds scene-configured lookup tables that map Rewired joystick hardware and template elements to
 * glyph sprites, and Unity key codes to display names. Awake stores the instance in a static
 * field, and the static lookups read through it. Before any Awake they return null, false or the
 * key code's enum name.
 */
using System;
using UnityEngine;
using Rewired;
using Rewired.Data.Mapping;

public class ControllerGlyphs : MonoBehaviour
{
    /// <summary>
    /// One entry per joystick hardware map; glyphs are matched by Rewired element identifier id,
    /// and the first match wins.
    /// </summary>
    [Serializable]
    class ControllerEntry
    {
        public string name;
        public HardwareJoystickMap joystick;
        public GlyphEntry[] glyphs;

        public Sprite GetGlyph(int elementIdentifierId)
        {
            if (glyphs == null) return null;
            for (int i = 0; i < glyphs.Length; i++)
            {
                if (glyphs[i] == null) continue;
                if (glyphs[i].elementIdentifierId != elementIdentifierId) continue;
                return glyphs[i].GetGlyph();
            }
            return null;
        }
    }

    /// <summary>
    /// A single template table that serves every controller template.
    /// </summary>
    [Serializable]
    class ControllerTemplateEntry
    {
        public string name;
        public HardwareJoystickTemplateMap joystick;
        public GlyphEntry[] glyphs;

        public Sprite GetGlyph(int elementIdentifierId)
        {
            if (glyphs == null) return null;
            for (int i = 0; i < glyphs.Length; i++)
            {
                if (glyphs[i] == null) continue;
                if (glyphs[i].elementIdentifierId != elementIdentifierId) continue;
                return glyphs[i].GetGlyph();
            }
            return null;
        }
    }

    [Serializable]
    class GlyphEntry
    {
        public int elementIdentifierId;
        public Sprite glyph;

        public Sprite GetGlyph()
        {
            return glyph;
        }
    }

    /// <summary>
    /// Display-name override for a keyboard key; keys without an entry fall back to the KeyCode
    /// enum name.
    /// </summary>
    [Serializable]
    public class KeyboardKeyName
    {
        public KeyCode keyCode;
        public string name = string.Empty;
    }

    [SerializeField] ControllerEntry[] controllers;
    [SerializeField] ControllerTemplateEntry controllerTemplate;

    [SerializeField]
    KeyboardKeyName[] keyboardKeyNames;

    #region Singleton
    private static ControllerGlyphs Instance;
    #endregion

    void Awake()
    {
        // The instance that runs Awake last is the one the static methods use.
        Instance = this;
    }

    public static Sprite GetGlyphForJoystick(System.Guid joystickGuid, int elementIdentifierId)
    {
        if (Instance == null) return null;
        if (Instance.controllers == null) return null;

        for (int i = 0; i < Instance.controllers.Length; i++)
        {
            if (Instance.controllers[i] == null) continue;
            if (Instance.controllers[i].joystick == null) continue;
            // The first entry with the matching GUID decides the result: if it lacks the element,
            // the result is null even when a later entry has it.
            if (Instance.controllers[i].joystick.Guid != joystickGuid) continue;
            return Instance.controllers[i].GetGlyph(elementIdentifierId);
        }
        return null; // not found
    }

    public static Sprite GetGlyphForTemplate(System.Guid templateGuid, int elementIdentifierId)
    {
        if (Instance == null) return null;
        if (Instance.controllerTemplate == null) return null;
        // templateGuid is not consulted, so every template resolves through the one
        // controllerTemplate table.
        return Instance.controllerTemplate.GetGlyph(elementIdentifierId);
    }

    public static bool ContainsJoystick(System.Guid joystickGuid)
    {
        // Runs the same search as GetGlyphForJoystick, so true means that method will read a
        // hardware entry rather than return null because no hardware matched.
        if (Instance == null || Instance.controllers == null) return false;

        for (int i = 0; i < Instance.controllers.Length; i++)
        {
            if (Instance.controllers[i] == null) continue;
            if (Instance.controllers[i].joystick == null) continue;
            if (Instance.controllers[i].joystick.Guid != joystickGuid) continue;
            return true;
        }
        return false; // not found
    }
    
    public static string GetKeyboardKeyName(KeyCode keyCode)
    {
        if (Instance == null) return keyCode.ToString();

        // Returns the first matching name; KeyCode.Space with no entry falls through to "Space".
        for (int i = 0; i < Instance.keyboardKeyNames.Length; i++)
        {
            if (Instance.keyboardKeyNames[i].keyCode != keyCode) continue;
            return Instance.keyboardKeyNames[i].name;
        }
        return keyCode.ToString(); // not found
    }
}
