/*
 * Shows which input performs a Rewired action for one player. When the player has a valid joystick
 * it shows a glyph sprite. On PC without one it shows a text key label. On other platforms it only
 * logs a warning. The joystick glyph comes from the per-hardware tables in ControllerGlyphs and
 * falls back to the joystick's first controller template. Init can be called again to refresh the
 * prompt after controllers change.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using TMPro;

public class ButtonPrompt : MonoBehaviour
{
    /// <summary>
    /// Default action name, used when Init receives no action.
    /// </summary>
    public string action;
    public Image glyph;

    public GameObject key;
    public TextMeshProUGUI keyText;
    /// <summary>
    /// When set, Start swaps the key text colour and the key background colour once.
    /// </summary>
    public bool invertColours;

    /// <summary>
    /// Selects which keyboard key of an axis action to show: positive picks the positive-pole key,
    /// negative the negative-pole key, and zero the first mapping of any kind.
    /// </summary>
    public int axisContribution;

    void Start()
    {
        if (invertColours)
        {
            Color temp = keyText.color;
            keyText.color = key.GetComponent<Image>().color;
            key.GetComponent<Image>().color = temp;
        }
    }

    /// <summary>
    /// A non-null action argument overrides the inspector action for this call only.
    /// </summary>
    public virtual void Init(Rewired.Player rewiredPlayer, string action = null)
    {
        if (action == null) action = this.action;

        // We have a controller assigned and connected
        if (Singleton<GameManager>.Instance.DoesPlayerHaveValidJoystick(rewiredPlayer))
        {
            // The glyph Image may sit on this prompt's own GameObject, and deactivating that would
            // hide the whole prompt, so in that case only the Image component is toggled.
            if (glyph.gameObject != gameObject)
            {
                glyph.gameObject.SetActive(true);
            }
            else
            {
                glyph.enabled = true;
            }
            if (key != null) key.SetActive(false);

            // Get the first action element map with the specified action for the first joystick
            ActionElementMap aem = rewiredPlayer.controllers.maps.GetFirstElementMapWithAction(rewiredPlayer.controllers.Joysticks[0], action, skipDisabledMaps: true);

            // Without a mapping for the action, an error is logged and the glyph keeps whatever
            // sprite it had.
            if (aem != null) // We have a mapping to the specified action
            {
                Sprite glyphSprite = null;
                // The hardware type GUID identifies the device model and is matched against the
                // joystick maps stored in ControllerGlyphs.
                if (ControllerGlyphs.ContainsJoystick(rewiredPlayer.controllers.Joysticks[0].hardwareTypeGuid))
                {
                    glyphSprite = ControllerGlyphs.GetGlyphForJoystick(rewiredPlayer.controllers.Joysticks[0].hardwareTypeGuid, aem.elementIdentifierId);
                }
                else
                {
                    // No genuine joystick glyphs available
                    // Gather any glyph data from template instead
                    Debug.Log("Joystick hardware ID not found for " + rewiredPlayer.controllers.Joysticks[0].hardwareName + " with guid " + rewiredPlayer.controllers.Joysticks[0].hardwareTypeGuid);
                    // A joystick with no templates leaves glyphSprite null, which leads to the
                    // error log below.
                    if (rewiredPlayer.controllers.Joysticks[0].templateCount != 0)
                    {
                        var templateMap = rewiredPlayer.controllers.Joysticks[0].Templates[0];

                        var targets = new System.Collections.Generic.List<ControllerTemplateElementTarget>();
                        // GetElementTargets fills the list with the template elements that the
                        // mapped joystick element corresponds to; with none, Init returns and the
                        // glyph keeps its previous sprite.
                        if (templateMap.GetElementTargets(aem, targets) == 0)
                        {
                            // No target assigned to this action
                            return;
                        }

                        // Only the first template element is used when several match.
                        var target = targets[0];
                        glyphSprite = ControllerGlyphs.GetGlyphForTemplate(templateMap.typeGuid, target.element.id);
                    }
                }

                if (glyphSprite != null)
                {
                    glyph.sprite = glyphSprite;
                }
                else
                {
                    Debug.LogError("Gylph not found for " + rewiredPlayer.controllers.Joysticks[0].hardwareName);
                }
            }
            else
            {
                Debug.LogError(rewiredPlayer.controllers.Joysticks[0].hardwareName + " not recognised");
            }
        }
        // Use keyboard glyph
        else if (Singleton<SettingsManager>.Instance.currentPlatform != SettingsManager.Platform.PC)
        {
            // No controller on a platform explicitly designed to have one assigned
            Debug.LogWarning("Button prompt tried to display a keyboard glyph for a player with no controller on console platform!", gameObject);
        }
        else
        {
            // Hide glyph image - standalone builds are designed with optional controller support
            if (glyph != null)
            {
                // Same check as in the joystick branch: if the glyph shares this GameObject, only
                // the Image is disabled.
                if (glyph.gameObject != gameObject)
                {
                    glyph.gameObject.SetActive(false);
                }
                else
                {
                    glyph.enabled = false;
                }
            }
            
            key.SetActive(true);

            string keyStr = string.Empty;
            // Axis-neutral prompts take the first keyboard mapping found for the action, whatever
            // its pole.
            if (axisContribution == 0)
            {
                var firstElementMap = rewiredPlayer.controllers.maps.GetFirstElementMapWithAction(ControllerType.Keyboard, action, skipDisabledMaps: true);
                // With no keyboard mapping, Init returns and the key text keeps its previous
                // value.
                if (firstElementMap == null) return;

                keyStr = ControllerGlyphs.GetKeyboardKeyName(firstElementMap.keyCode);
                keyStr = keyStr.ToUpper();
            }
            else
            {
                // Scans every keyboard button map for the action; for example, with
                // axisContribution -1 on an axis bound to A (negative) and D (positive), A is
                // shown.
                var buttonElementMaps = rewiredPlayer.controllers.maps.ButtonMapsWithAction(ControllerType.Keyboard, action, skipDisabledMaps: true);
                foreach (var map in buttonElementMaps)
                {
                    if (axisContribution > 0 && map.axisContribution == Pole.Positive)
                    {
                        keyStr = ControllerGlyphs.GetKeyboardKeyName(map.keyCode);
                        keyStr = keyStr.ToUpper();
                        break;
                    }
                    else if (axisContribution < 0 && map.axisContribution == Pole.Negative)
                    {
                        keyStr = ControllerGlyphs.GetKeyboardKeyName(map.keyCode);
                        keyStr = keyStr.ToUpper();
                        break;
                    }
                }
            }

            // Ends up empty when no key with the requested pole was found.
            keyText.text = keyStr;
        }
    }

}
