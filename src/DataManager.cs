/*
 * Saves, loads and deletes options, match settings and unlocked items as files through a
 * PlatformData instance that persists across scenes. LoadPlatformData must run before the save and
 * load methods, because they use platformData without creating it. Only DeleteOptionsFromDisk
 * creates it on demand. Each load passes its callback to LoadJSON when the file exists; otherwise
 * it calls the callback right away with null.
 */
using System;
using UnityEngine;

public class DataManager : Singleton<DataManager>
{
    const string optionsFilename = "options.json";
    /// <summary>
    /// Match settings are stored under this modifiers name, not under a settings name.
    /// </summary>
    const string modifiersFilename = "modifiers.json";
    /// <summary>
    /// Despite the .data extension, this file is written and read with SaveJSON and LoadJSON like
    /// the other two.
    /// </summary>
    const string unlockedItemsFilename = "save.data";
    PlatformData platformData;

    void Awake()
    {
        // Keeps the manager and its platformData alive when scenes change.
        DontDestroyOnLoad(gameObject);
    }

    public void LoadPlatformData()
    {
        // Replaces any existing instance, so calling this again discards the previous one.
        platformData = new PlatformData();
    }

    public void SaveOptionsToDisk(GameOptions options, Action<bool> OnOptionsSaved)
    {
        // A null argument writes default options instead of nothing, so the file is always
        // replaced.
        if (options == null)
        {
            Debug.Log("GameOptions is empty, creating new instance");
            options = new GameOptions();
        }
        platformData.SaveJSON<GameOptions>(optionsFilename, options, OnOptionsSaved);
    }

    public void LoadOptionsFromDisk(Action<GameOptions> OnOptionsLoaded)
    {
        if (platformData.FileExists(optionsFilename))
        {
            platformData.LoadJSON<GameOptions>(optionsFilename, OnOptionsLoaded);
        }
        else
        {
            Debug.Log("Options file not found");
            // Callers must treat null as "no saved options" and fall back to defaults themselves.
            OnOptionsLoaded(null);
        }
    }

    public void DeleteOptionsFromDisk()
    {
        if (platformData == null)
        {
            LoadPlatformData();
        }

        platformData.DeleteFile(optionsFilename);
    }

    public GameOptions RestoreDefaultOptions()
    {
        // Only builds fresh defaults; the file on disk stays unchanged until SaveOptionsToDisk is
        // called.
        return new GameOptions();
    }

    // MatchSettings
    public void SaveMatchSettingsToDisk(MatchSettings matchSettings, Action<bool> OnMatchSettingsSaved)
    {
        if (matchSettings == null)
        {
            Debug.Log("MatchSettings is empty, creating new instance");
            matchSettings = new MatchSettings();
        }
        platformData.SaveJSON<MatchSettings>(modifiersFilename, matchSettings, OnMatchSettingsSaved);
    }

    public void LoadMatchSettingsFromDisk(Action<MatchSettings> OnMatchSettingsLoaded)
    {
        if (platformData.FileExists(modifiersFilename))
        {
            platformData.LoadJSON<MatchSettings>(modifiersFilename, OnMatchSettingsLoaded);
        }
        else
        {
            Debug.Log("Custom match settings file not found");
            // Called at once with null when the file is missing, before this method returns.
            OnMatchSettingsLoaded(null);
        }
    }

    public void DeleteMatchSettingsFromDisk()
    {
        platformData.DeleteFile(modifiersFilename);      
    }

    // Unlocked Items
    public void SaveUnlockedItemsToDisk(UnlockedItems unlockedItems, Action<bool> OnUnlockedItemsSaved)
    {
        // Saving null here writes an empty UnlockedItems over the saved file.
        if (unlockedItems == null)
        {
            Debug.Log("CRITICAL ERROR - Unlocked items data is empty, creating new instance");
            unlockedItems = new UnlockedItems();
        }
        platformData.SaveJSON<UnlockedItems>(unlockedItemsFilename, unlockedItems, OnUnlockedItemsSaved);
    }

    public void LoadUnlockedItemsFromDisk(Action<UnlockedItems> OnUnlockedItemsLoaded)
    {
        if (platformData.FileExists(unlockedItemsFilename))
        {
            platformData.LoadJSON<UnlockedItems>(unlockedItemsFilename, OnUnlockedItemsLoaded);
        }
        else
        {
            Debug.Log("WARNING - unlocked items file has NOT been found");
            OnUnlockedItemsLoaded(null);
        }
    }

    public void DeleteUnlockedItemsFromDisk()
    {
        platformData.DeleteFile(unlockedItemsFilename);
    }
}
