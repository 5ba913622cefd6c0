using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static SceneKit;

/// <summary>
/// The game's scene, as the engine would load it: managers, cameras, input, the menus, the gameplay HUD,
/// the levels and the prefabs the scripts hold, with blank art. Opening it wakes every object; the
/// game's own scripts do the rest.
/// </summary>
public static partial class GameScene
{
    public static GameObject Root { get; private set; }
    public static GameObject Prefabs { get; private set; }

    public static void Open(string dataPath, int seed = 1)
    {
        Engine.Reset();
        System.IO.Directory.CreateDirectory(dataPath);
        Application.persistentDataPath = dataPath;
        UnityEngine.Random.InitState(seed);
        SetLayers();

        Root = new GameObject("Scene");
        Root.SetActive(false);
        Prefabs = Obj("Prefabs", Root.transform);
        Prefabs.SetActive(false);

        BuildInput();
        BuildManagers();
        BuildCameras();
        BuildUI();
        BuildGameplayPrefabs();
        BuildLevels();
        FillBlanks(Root);

        Root.SetActive(true);
    }

    // Layers and tags as the project's settings name them.
    static readonly string[] layerNames =
    {
        "Player", "Obstacle", "Projectile", "PlayerDeath", "MovingFloor", "Plant", "Floor", "WetFloor",
        "Teleportal", "PlayerInsides", "Fire", "Hazard", "MeleeCollider", "DisarmCollider", "Powerup", "Debris",
    };

    static void SetLayers()
    {
        for (int i = 0; i < layerNames.Length; i++)
        {
            LayerMask.SetLayerName(8 + i, layerNames[i]);
        }
    }

    static void BuildManagers()
    {
        var gm = Obj("GameManager", Root.transform, typeof(GameManager), typeof(SettingsManager), typeof(DataManager),
            typeof(AudioManager), typeof(ParticleManager), typeof(DecalManager), typeof(CellManager), typeof(ColorManager),
            typeof(TimeKeeper), typeof(BoomerangFu.Common.PlatformTools.PlatformManager));

        var dlc = Obj("DLC", Root.transform);
        var config = ScriptableObject.CreateInstance<BelveNix.SteamDlcConfig>();
        config.dlcs.Add(new BelveNix.SteamDlcConfig.DlcEntry { Name = nameof(DownloadableContentID.FreshFlavorsPack), appID = DlcAppIds[0].ToString() });
        config.dlcs.Add(new BelveNix.SteamDlcConfig.DlcEntry { Name = nameof(DownloadableContentID.JustDessertsPack), appID = DlcAppIds[1].ToString() });
        Set(Add<BelveNix.DlcPlatformManager>(dlc), "steamDlcConfig", config);
    }

    /// <summary>The Steam app ids of the two DLC packs in this scene's config.</summary>
    public static readonly uint[] DlcAppIds = { 1001u, 1002u };

    static void BuildCameras()
    {
        var cam = Obj("Main Camera", Root.transform, typeof(Camera), typeof(Camera3D), typeof(CameraFX),
            typeof(UnityEngine.PostProcessing.Utilities.PostProcessingController), typeof(UnityStandardAssets.ImageEffects.BlurOptimized),
            typeof(GIFRecorder), typeof(Moments.Recorder));
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 0, -30);
        var camera3D = cam.GetComponent<Camera3D>();
        camera3D.gameCamera = cam.GetComponent<Camera>();
        // The field of view the game frames its rounds with (Camera3D.ResetFOV sets it at each
        // round's start).
        camera3D.gameCamera.fieldOfView = 16f;
        camera3D.uiCamera = Child<Camera>(cam.transform, "UI Camera");
        camera3D.xrayCamera = Child<Camera>(cam.transform, "XRay Camera");
        camera3D.uiCameraPostProcessing = Add<UnityEngine.PostProcessing.PostProcessingBehaviour>(camera3D.uiCamera.gameObject);
    }
}
