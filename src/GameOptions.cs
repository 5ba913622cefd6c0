/*
 * Holds the player's persistent option values in one serializable object, covering game, control,
 * gameplay, graphics, sound, keyboard and announcement settings. The constructor supplies every
 * default. SettingsManager swaps in a whole new instance when options are loaded or restored.
 */
using UnityEngine;

[System.Serializable]
public class GameOptions
{
    // Game
    public string language;
    public bool secondKeyboardAllowed;
    public bool recordReplays;
    public bool vibrationEnabled;
    public bool screenShakeEnabled;
    public bool freezeFramesEnabled;
    public bool conventionMode;
    public bool showButtonHints;
    public bool showRoundTips;

    // Control
    public bool xinput;

    // Gameplay
    public bool enableSlowMo;

    // Graphics
    public int graphicsQuality;
    public int graphicsVsync;
    public int graphicsResolutionWidth;
    public int graphicsResolutionHeight;
    public FullScreenMode graphicsFullscreen;

    // Sound
    public int sfxVolume;
    public int musicVolume;

    // Keyboard Configuration
    public KeyBindings keyboardOneBindings;
    public KeyBindings keyboardTwoBindings;

    // DLC One
    public bool hideDLCOneAnnouncement;
    public bool botsWearHats;

    // DLC Two
    public bool hideDLCTwoAnnouncement;

    public GameOptions()
    {
        // Empty means no language was chosen yet; ChangeLanguage then falls back to the system
        // language.
        language = "";
        secondKeyboardAllowed = false;

        xinput = true;
        vibrationEnabled = true;
        screenShakeEnabled = true;
        freezeFramesEnabled = true;
        conventionMode = false;
        showButtonHints = true;
        showRoundTips = false;
        recordReplays = true;

        enableSlowMo = true;

        // Zero width or height means no resolution was chosen; ApplyGraphicsOptions fills them
        // from the current screen, or with 1280x720 on Switch.
        graphicsResolutionWidth = 0;
        graphicsResolutionHeight = 0;
        graphicsQuality = 1;
        graphicsVsync = 1;
        graphicsFullscreen = FullScreenMode.FullScreenWindow;

        sfxVolume = 10;
        musicVolume = 10;

        // ApplyKeyBindings fills each set from Rewired's keyboard map whenever its
        // useCustomBindings flag is false.
        keyboardOneBindings = new KeyBindings();
        keyboardTwoBindings = new KeyBindings();

        hideDLCOneAnnouncement = false;
        hideDLCTwoAnnouncement = false;

        botsWearHats = false;
    }
}
