// The host game's part for the tests: CrewAwards loaded once through the stand-in mod loader (so its Harmony
// patches are applied once), and a fresh ship for each test, torn down after it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using CrewAwards;
using GameNetcodeStuff;
using HolidayShared;
using TMPro;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CrewAwards.Tests;

/// <summary>
/// Builds a small game scene for the award tests and drives it. The static constructor points
/// config and saves at a fresh temp folder, captures console output and loads the plugins once per
/// process. Each instance creates the network, walls, monitor, terminal, two players and round
/// objects, then starts the round unless told not to. Helpers step time in 0.1 s frames, type
/// terminal commands, deliver network messages and script a landed day or a met quota. Created
/// GameObjects are tracked so Dispose can destroy them, restore config values and delete the save
/// folder. Test parallelization is disabled because this state is process-wide.
/// </summary>
public sealed class Ship : IDisposable
{
    /// <summary>
    /// The folder name carries a new Guid, so separate test runs do not share config or save files.
    /// </summary>
    internal static readonly string Folder = Path.Combine(Path.GetTempPath(), "crewawards-tests-" + Guid.NewGuid().ToString("N"));
    internal static readonly StringWriter Out = new();
    /// <summary>
    /// Console text written while the plugins loaded, read once after Chainloader.Load.
    /// </summary>
    internal static readonly string LoadLog;

    static Ship()
    {
        Paths.ConfigPath = Path.Combine(Folder, "config");
        ES3.SaveFolder = Path.Combine(Folder, "saves");
        // Out must be attached before loading so the load messages end up in LoadLog and later in
        // each ship's Log.
        Console.SetOut(Out);
        Chainloader.Load(typeof(ModMenu.MenuPlugin), typeof(Plugin));
        LoadLog = Out.ToString();
    }

    internal readonly NetworkManager Network;
    internal readonly StartOfRound Round;
    internal readonly PlayerControllerB Alice, Bob;
    internal readonly Terminal Terminal;
    internal readonly TimeOfDay Quota;
    internal readonly HUDManager Hud;
    internal readonly GameNetworkManager Game;
    internal readonly RoundManager Rounds;
    internal readonly ManualCameraRenderer Map;
    internal readonly Material ScreenOn;
    private readonly List<GameObject> _made = new();
    /// <summary>
    /// Length of Out when this ship was made, so Log returns only text written since.
    /// </summary>
    private readonly int _logFrom;

    /// <summary>A ship with Alice (client 0, local) and Bob (client 1, modded), the session started.</summary>
    internal Ship(bool host = true, string save = "LCSaveFile1", bool start = true, Action<Ship> before = null)
    {
        _logFrom = Out.GetStringBuilder().Length;
        // Reset for every ship because tests such as the Christmas one change it.
        Plugin.Christmas.Mode = ChristmasMode.Off;
        Network = Make<NetworkManager>("NetworkManager");
        // As host, client 1 is connected alongside the local client 0. As a client only, the local
        // player is set to Bob further down.
        if (host) { Network.StartHost(); Network.ConnectClient(1); }
        else Network.StartClient();

        var ship = Made(new GameObject("Ship")).transform;
        // SetParent keeps world positions, so BackWall's face sits near z 3.0 and SideWall's near
        // x 5.0, where the plaque tests expect walls.
        Box("BackWall", new Vector3(0, 1.5f, 3.1f), new Vector3(10, 3, 0.2f)).transform.SetParent(ship, true);
        Box("SideWall", new Vector3(5.1f, 1.5f, 0), new Vector3(0.2f, 3, 6)).transform.SetParent(ship, true);
        var texture = new RenderTexture(1040, 720, 24, RenderTextureFormat.ARGB32);
        ScreenOn = new Material(Shader.Find("HDRP/Unlit")) { name = "ScreenOn" };
        ScreenOn.SetTexture("_MainTex", texture);
        var monitor = Box("Monitor", new Vector3(0, 1.7f, 2.9f), new Vector3(1.2f, 0.8f, 0.1f));
        monitor.transform.SetParent(ship, true);
        // The screen is the second material, matching materialIndex 1 and onScreenMat below.
        monitor.GetComponent<MeshRenderer>().sharedMaterials = new[] { new Material(Shader.Find("HDRP/Lit")), ScreenOn };
        Map = Make<ManualCameraRenderer>("MapScreen");
        Map.mesh = monitor.GetComponent<MeshRenderer>();
        Map.materialIndex = 1;
        Map.onScreenMat = ScreenOn;
        Map.cam = Make<Camera>("MapCamera");
        Map.cam.targetTexture = texture;

        Terminal = Make<Terminal>("Terminal");
        Terminal.groupCredits = 500;
        Terminal.screenText = Make<TMP_InputField>("TerminalScreen");
        Terminal.screenText.text = "";
        Hud = Make<HUDManager>("HUDManager");
        Hud.UIAudio = Make<AudioSource>("UIAudio");
        Quota = Make<TimeOfDay>("TimeOfDay");
        Quota.profitQuota = 200;
        Rounds = Make<RoundManager>("RoundManager");
        Game = Make<GameNetworkManager>("GameNetworkManager");
        Game.currentSaveFileName = save;
        Alice = Player("Alice");
        Bob = Player("Bob");
        Game.localPlayerController = host ? Alice : Bob;
        Round = Make<StartOfRound>("StartOfRound");
        Round.allPlayerScripts = new[] { Alice, Bob };
        // Maps client ids 0 and 1 to player slots 0 and 1.
        Round.ClientPlayerList = new() { [0] = 0, [1] = 1 };
        Round.localPlayerController = Game.localPlayerController;
        Round.elevatorTransform = ship;
        Round.mapScreen = Map;
        Round.inShipPhase = true;
        Round.collidersAndRoomMaskAndDefault = LayerMask.GetMask("Default");
        // Stats follow the order of allPlayerScripts: turnAmount 25 for Alice and 3 for Bob.
        Round.gameStats = new EndOfGameStats { allPlayerStats = new[] { new PlayerStats { turnAmount = 25 }, new PlayerStats { turnAmount = 3 } } };
        // Runs after every field is set but before Start, so a test can change the scene first.
        before?.Invoke(this);
        if (start) Start();
    }

    internal void Start()
    {
        // One 0.1 s frame follows Start.
        Round.Start();
        Frames(0.1f);
    }

    internal T Make<T>(string name) where T : Component => Made(new GameObject(name)).AddComponent<T>();

    private GameObject Made(GameObject go) { _made.Add(go); return go; }

    private GameObject Box(string name, Vector3 at, Vector3 size)
    {
        var go = Made(GameObject.CreatePrimitive(PrimitiveType.Cube));
        go.name = name;
        go.transform.position = at;
        go.transform.localScale = size;
        return go;
    }

    private PlayerControllerB Player(string name)
    {
        var p = Make<PlayerControllerB>(name);
        p.playerUsername = name;
        p.health = 100;
        p.isPlayerControlled = true;
        p.isInHangarShipRoom = true;
        p.ItemSlots = new GrabbableObject[4];
        return p;
    }

    internal GrabbableObject Scrap(int value)
    {
        var g = Make<GrabbableObject>("Scrap");
        g.scrapValue = value;
        g.itemProperties = ScriptableObject.CreateInstance<Item>();
        g.itemProperties.itemName = "Scrap";
        g.itemProperties.isScrap = true;
        return g;
    }

    internal void Frames(float seconds)
    {
        // Steps in fixed 0.1 s frames, and the 1e-4 tolerance keeps float drift from adding a
        // frame. Frames(0.3f) runs 3 frames and Frames(0.25f) also runs 3.
        for (float t = 0; t < seconds - 1e-4f; t += 0.1f) StandIn.Frame(0.1f);
    }

    internal string Log => Out.GetStringBuilder().ToString(_logFrom, Out.GetStringBuilder().Length - _logFrom);

    internal string Type(string text) => Terminal.Submit(text);

    internal IReadOnlyList<(string Name, ulong Target, byte[] Bytes)> Sent => Network.CustomMessagingManager.Sent;

    /// <summary>
    /// Writes the payload into a temporary buffer that starts at 64 bytes and may grow to 65536,
    /// then hands the bytes in as if they came from sender.
    /// </summary>
    internal void Deliver(string name, ulong sender, Action<FastBufferWriter> write)
    {
        using var w = new FastBufferWriter(64, Allocator.Temp, 65536);
        write(w);
        Network.CustomMessagingManager.Deliver(name, sender, w.ToArray());
    }

    /// <summary>A landed day: both out, Alice brings in 300 and Bob 100 of scrap, both back, the ship leaves and the
    /// day ends with Bob's client tally.</summary>
    internal void Day(double[] bobsDay = null)
    {
        // Half-second frames separate each step, so both players are in the ship's state for those
        // frames when leaving, then Alice returns with 300 of scrap, then Bob with 100.
        Round.inShipPhase = false;
        Round.shipHasLanded = true;
        Frames(0.5f);
        Alice.isInHangarShipRoom = Bob.isInHangarShipRoom = false;
        Frames(0.5f);
        Alice.isInHangarShipRoom = true;
        Alice.SetItemInElevator(true, true, Scrap(300));
        Frames(0.5f);
        Bob.isInHangarShipRoom = true;
        Bob.SetItemInElevator(true, true, Scrap(100));
        Frames(0.5f);
        Round.ShipHasLeft();
        Round.shipHasLanded = false;
        Round.inShipPhase = true;
        Round.EndOfGame();
        // Bob's tally is a byte 1, a count byte 7 and seven doubles, all zero when bobsDay is
        // null.
        Deliver("CrewAwards.Day", 1, w => { w.WriteValueSafe((byte)1); w.WriteValueSafe((byte)7); foreach (var v in bobsDay ?? new double[7]) w.WriteValueSafe(v); });
        Frames(0.2f);
    }

    /// <summary>The quota met after a day, and the reel played through.</summary>
    internal void MeetQuota(float seconds = 45)
    {
        // 400 fulfilled against the profitQuota of 200 set in the constructor, and the default 45
        // s of frames lets the reel play out.
        Quota.quotaFulfilled = 400;
        Quota.SetNewProfitQuota();
        Frames(seconds);
    }

    public void Dispose()
    {
        // The reel is stopped before the objects are destroyed. Config values tests may change are
        // set back to fixed values, and the saves are deleted so the next ship starts without a
        // saved tally.
        Reel.Stop();
        foreach (var go in _made) UnityEngine.Object.Destroy(go);
        Plugin.ShowReel.Value = Plugin.ShowPlaque.Value = Plugin.ShowFinal.Value = true;
        Plugin.ReelOnHud.Value = Plugin.LogTally.Value = false;
        Plugin.ReelDelay.Value = 6f;
        Plugin.SoundVolume.Value = 1f;
        if (Directory.Exists(ES3.SaveFolder)) Directory.Delete(ES3.SaveFolder, true);
    }
}
