/*
 * Runs the game's boot from a console entry point, with no player around it. Main finds the
 * project folder and points Application's data, persistent and cache paths into it.
 * BootScene.Build then creates the scene objects inactive, sets their fields, and activates _ROOT
 * before GameManager. An Eventer scope owned by the GameManager object logs each boot event name.
 * Main steps FrameLoop once per iteration and asks Lua for UpdateCount after each frame. It exits
 * 0 after five frames with a positive count, 1 when the frame limit runs out, and 2 when no
 * project folder is found.
 */
using System;
using System.IO;
using System.Threading;
using DownloadCommander;
using LuaInterface;
using PathologicalGames;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>The objects the boot scene holds, wired as the scene would wire them.</summary>
public static class BootScene
{
    /// <summary>
    /// Lays out the boot scene; returns the GameManager object. Like a scene load, every object is built inactive with its
    /// serialized fields set, then activated (Awake/OnEnable), _ROOT first; the frame loop then runs Start.
    /// </summary>
    public static GameObject Build()
    {
        // The GameManager object and its cameras (GameManager.Awake finds them by name).
        GameObject gm = new GameObject("GameManager");
        // Deactivated before any component is added, so no Awake runs while the scene is still
        // being wired; it is activated only at the end, after _ROOT.
        gm.SetActive(false);
        // Depth sets the draw order, lowest first: EnvCamera 0, ActorCamera 1, CardCamera 2,
        // HeadTagCamera 3 and UICamera 10 on top; only UICamera is orthographic.
        Camera actorCamera = AddCamera(gm, "ActorCamera", 1, false);
        Camera cardCamera = AddCamera(gm, "CardCamera", 2, false);
        Camera uiCamera = AddCamera(gm, "UICamera", 10, true);
        AddCamera(gm, "HeadTagCamera", 3, false).gameObject.layer = LayerMask.NameToLayer("HeadTag");
        Camera envCamera = AddCamera(gm, "EnvCamera", 0, false);
        // The shock animators (UGUIHelper.Play*CameraShock): the controller art is not here, so each placeholder
        // controller holds only the state "normal"; the shock states are the game's data.
        foreach (Camera shaken in new[] { actorCamera, envCamera })
            shaken.gameObject.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { states = new[] { "normal" } };
        // Kept for HandCardsManager.RaycasterSource below, so card raycasts use the card camera's
        // raycaster.
        var cardRaycaster = cardCamera.gameObject.AddComponent<SortingGroup2DRaycaster>();
        // CameraControl is given the camera on its own object.
        actorCamera.gameObject.AddComponent<CameraControl>().mainCamera = actorCamera;
        actorCamera.gameObject.AddComponent<SceneCaptureControl>();
        GameObject devCanvas = Child(gm, "_DEV_INFO_CANVAS", typeof(RectTransform));
        devCanvas.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        // The FPS overlay starts hidden; its TextFPS child is still created under it and wakes
        // only if the canvas is turned on.
        devCanvas.SetActive(false);
        Child(devCanvas, "TextFPS", typeof(RectTransform)).AddComponent<Text>().text = "0";

        // Held inactive like gm, so every manager below is fully configured before its Awake runs.
        GameObject root = new GameObject("_ROOT");
        root.SetActive(false);
        root.AddComponent<SingletonStableProperty>();

        // UI root: a screen-space canvas drawn by the UI camera.
        GameObject uiRoot = Child(Child(root, "UI_SYSTEM"), "_UI_ROOT", typeof(RectTransform));
        Canvas canvas = uiRoot.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.worldCamera = uiCamera;
        // Lets the EventSystem hit-test the graphics on this canvas.
        uiRoot.AddComponent<GraphicRaycaster>();

        GameObject eventSystem = Child(root, "EventSystem");
        // Kept so HandItemManager can be given this EventSystem as its curEventSystem.
        EventSystem es = eventSystem.AddComponent<EventSystem>();

        // Global managers, one object each.
        GameObject managers = Child(root, "GLOBAL_MANAGER");
        Child(managers, "_SDK_MANAGER").AddComponent<SDKConfig>();
        Child(managers, "BugReport").AddComponent<BugReport>();
        Child(managers, "DownloadManager").AddComponent<DownloadManager>();
        Child(managers, "Downloader").AddComponent<Downloader>();
        Child(managers, "BundleMgr").AddComponent<BundleMgr>();
        Child(managers, "AutoPatchServer").AddComponent<AutoPatchServer>();
        Child(managers, "AutoPatchUI").AddComponent<AutoPatchUI>();
        AddAudio(Child(managers, "AudioManager"));
        AddPools(Child(managers, "SpawnPoolManager"));
        Child(managers, "FxManager").AddComponent<FxManager>();
        Child(managers, "ActorManager").AddComponent<ActorManager>();
        Child(managers, "SpellManager").AddComponent<SpellManager>();
        Child(managers, "TutorialManager").AddComponent<TutorialManager>();
        Child(managers, "GesturesHandleManager").AddComponent<GesturesHandleManager>();
        Child(managers, "PingComponent").AddComponent<PingComponent>();
        Child(managers, "SystemInput").AddComponent<SystemInput>();
        Child(managers, "NativeManager").AddComponent<NativeManager>();
        DirServerManager dir = Child(managers, "DirServerManager").AddComponent<DirServerManager>();
        dir.debugServerListAddr = "127.0.0.1";
        dir.debugActorListAddr = "127.0.0.1";

        // Card roots.
        GameObject cards = Child(root, "CARD_GROUP_ROOT");
        Child(cards, "_HAND_CARDS_ROOT").AddComponent<HandCardsManager>().RaycasterSource = cardRaycaster;
        Child(cards, "_HAND_ITEM_ROOT").AddComponent<HandItemManager>().curEventSystem = es;
        Child(cards, "_SHOW_CARDS_ROOT").AddComponent<ShowCardManager>().HandCardPrefabPath = "Card/Card";
        Child(cards, "_CARD_TARGET_ROOT").AddComponent<CardTargetManager>().CardTargetPrefabPath = "Card/CardTarget";
        // CurrentCardAgent gets the same Card/Card resource path that ShowCardManager uses for its
        // hand card prefab.
        Child(cards, "_CURRENT_CARD_ROOT").AddComponent<CurrentCardAgent>().CurCardAgent = "Card/Card";
        // In front of the card camera: the hand along the bottom of its view, the targets above the auto-select band.
        cards.transform.localPosition = new Vector3(0f, 0f, 15f);
        // transform.Find matches direct children by name, so these strings must equal the names
        // given to Child above.
        cards.transform.Find("_HAND_CARDS_ROOT").localPosition = new Vector3(0f, -6.5f, 0f);
        cards.transform.Find("_CARD_TARGET_ROOT").localPosition = new Vector3(0f, 5f, 0f);

        // Added while gm is still inactive, so GameManager.Awake runs only at gm.SetActive(true),
        // once every _ROOT component has woken.
        gm.AddComponent<GameManager>();

        // Activating _ROOT first runs Awake/OnEnable for all managers and the card roots; only
        // then does gm wake and GameManager look up its cameras.
        root.SetActive(true);
        gm.SetActive(true);
        return gm;
    }

    /// <summary>
    /// Creates a named object holding the given component types. It is parented with
    /// worldPositionStays false, so its local position, rotation and scale stay at identity under
    /// the parent.
    /// </summary>
    static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        GameObject go = new GameObject(name, components);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>
    /// Each camera gets its own child object under parent, named so it can be found by name later.
    /// </summary>
    static Camera AddCamera(GameObject parent, string name, float depth, bool orthographic)
    {
        Camera cam = Child(parent, name).AddComponent<Camera>();
        cam.depth = depth;
        cam.orthographic = orthographic;
        return cam;
    }

    // AudioManager with its three sources and the main mixer's groups.
    static void AddAudio(GameObject go)
    {
        AudioMixer mixer = new AudioMixer
        {
            name = "Main",
            groups = new[] { "Master", "Master/SFX", "Master/SFX/MasterSpell", "Master/SFX/OtherSpell", "Master/SFX/Event", "Master/CV", "Master/SceneSFX" },
            snapshots = new[] { "Normal", "Animation", "CG" },
        };
        AudioManager audio = go.AddComponent<AudioManager>();
        audio.mainMixer = mixer;
        audio.masterSpellSFXMixer = mixer.FindMatchingGroups("MasterSpell")[0];
        audio.otherSpellSFXMixer = mixer.FindMatchingGroups("OtherSpell")[0];
        audio.eventSFXMixer = mixer.FindMatchingGroups("Event")[0];
        audio.actorCVMixer = mixer.FindMatchingGroups("CV")[0];
        audio.sceneSFXMixer = mixer.FindMatchingGroups("SceneSFX")[0];
        // The BGM source loops and gets no mixer group, unlike CV and Event, which are routed to
        // their groups just below.
        audio.audioSourceBGM = Child(go, "BGM").AddComponent<AudioSource>();
        audio.audioSourceBGM.loop = true;
        audio.audioSourceBGM.gameObject.AddComponent<Animation>();
        audio.audioSourceCV = Child(go, "CV").AddComponent<AudioSource>();
        audio.audioSourceCV.outputAudioMixerGroup = audio.actorCVMixer;
        audio.audioSourceEvent = Child(go, "Event").AddComponent<AudioSource>();
        audio.audioSourceEvent.outputAudioMixerGroup = audio.eventSFXMixer;
        // The scene's AudioListener sits on the AudioManager object itself.
        go.AddComponent<AudioListener>();
    }

    /// <summary>
    /// Gives SpawnPoolManager three separate pools, each on its own child object.
    /// </summary>
    static void AddPools(GameObject go)
    {
        SpawnPoolManager pools = go.AddComponent<SpawnPoolManager>();
        pools.ActorComponentSpawnPool = Child(go, "ActorComponentSpawnPool").AddComponent<SpawnPool>();
        pools.FxComponentSpawnPool = Child(go, "FxComponentSpawnPool").AddComponent<SpawnPool>();
        pools.OtherComponentSpawnPool = Child(go, "OtherComponentSpawnPool").AddComponent<SpawnPool>();
    }
}

public static class Program
{
    /// <summary>
    /// Runs the boot: frames paced at 30 per second (so HTTP has time) until Lua has run UpdateLua a few times in the
    /// game state, or the frame limit. Args: [frameLimit] [--editor] (run as in the editor: the dev SDK in place).
    /// </summary>
    public static int Main(string[] args)
    {
        Application.isEditor = Array.IndexOf(args, "--editor") >= 0;
        // Dropping the flag makes the frame limit the first remaining argument wherever --editor
        // stood; for example "--editor 600" gives 600.
        args = Array.FindAll(args, a => a != "--editor");
        // int.Parse throws on a non-numeric first argument. The default of 1200 frames at a 33 ms
        // sleep each is about 40 seconds of sleep alone.
        int frameLimit = args.Length > 0 ? int.Parse(args[0]) : 1200;
        // Tries the working directory first, then the executable's folder; FindRepo walks up from
        // each.
        string repo = FindRepo(Directory.GetCurrentDirectory()) ?? FindRepo(AppContext.BaseDirectory);
        if (repo == null)
        {
            Console.Error.WriteLine("Cannot find the project folder (the one holding Assets/Resources) from here.");
            return 2;
        }
        Application.dataPath = repo + "/Assets";
        Application.persistentDataPath = repo + "/persistent";
        Application.temporaryCachePath = repo + "/persistent/.cache";
        // Creates persistent and persistent/.cache together, and does nothing if they exist.
        Directory.CreateDirectory(Application.temporaryCachePath);
        Debug.LogFormat("[example] dataPath [{0}] persistentDataPath [{1}]", Application.dataPath, Application.persistentDataPath);

        GameObject gm = BootScene.Build();
        Debug.LogFormat("[example] SDK {0} init answer [{1}]", SDKSender.GetSDKType(), SDKReceiver.GetInitParam());
        // Print each boot step as the game announces it.
        var trace = new Eventer.Scope(gm);
        foreach (string step in BootSteps)
        {
            string name = step;
            // Prints the step name, then its Fire arguments joined by commas when there are any.
            // For example, GameStartProgressValue fired with 0.5 prints "[boot]
            // GameStartProgressValue 0.5".
            trace.Listen(name, args => Debug.LogFormat("[boot] {0}{1}", name, args == null || args.Length == 0 ? "" : " " + string.Join(", ", args)));
        }
        int luaFrames = 0;
        for (int frame = 0; frame < frameLimit; frame++)
        {
            FrameLoop.Step();
            // Lua is queried only once it has started, since DoString needs a running Lua state.
            if (LuaManager.Ins.IsLuaStarted())
            {
                object[] ret = LuaManager.Ins.DoString("return UpdateCount, LastTick, LastDelta");
                // Treats a missing or nil UpdateCount as 0, so that frame does not count toward
                // the five.
                long count = ret != null && ret.Length > 0 && ret[0] != null ? Convert.ToInt64(ret[0]) : 0;
                if (count > 0)
                {
                    Debug.LogFormat("[example] frame {0}: UpdateLua #{1} tick {2:0.000} delta {3:0.000}", Time.frameCount, count, ret[1], ret[2]);
                    // Counts frames with a positive UpdateCount, not consecutive ones; the fifth
                    // such frame ends the run with 0.
                    if (++luaFrames >= 5)
                    {
                        Debug.Log("[example] game state reached; UpdateLua runs each frame");
                        return 0;
                    }
                }
            }
            Thread.Sleep(33);
        }
        // The loop ran out before five counted Lua frames, so the run ends with exit code 1.
        Debug.LogWarningFormat("[example] frame limit {0} reached before the game state", frameLimit);
        return 1;
    }

    /// <summary>
    /// Eventer keys listeners by the string alone, so names that are not GameEvent constants, such
    /// as StartGameLogic or EnterVersionUpdateCheck, are heard all the same.
    /// </summary>
    static readonly string[] BootSteps =
    {
        "BinaryPackageParamInitized", "GameLaunchFailed", "GameStartProgressValue", "EnterVersionUpdateCheck", "EnterVersionCheck",
        "ServerVersionFileDownloadStart", "ServerVersionFileDownloadFail", "ServerVersionFileInvalid", "VersionNeedInstallNewBinary",
        "QueryUserDownloadPatchFiles", "LeaveVersionCheck", "VersionUpdateFinished", "StartGameLogic", "ClearGameStartProgressBar",
    };

    /// <summary>
    /// Walks from dir up through its parents until one holds both Assets/Resources and Game.csproj.
    /// Path.GetDirectoryName returns null above the root, which ends the loop. Backslashes become
    /// forward slashes to match the "/Assets" and "/persistent" joins in Main.
    /// </summary>
    static string FindRepo(string dir)
    {
        for (; dir != null; dir = Path.GetDirectoryName(dir))
            if (Directory.Exists(Path.Combine(dir, "Assets", "Resources")) && File.Exists(Path.Combine(dir, "Game.csproj")))
                return dir.Replace('\\', '/');
        return null;
    }
}
