// The start: plays the host game's part for one quota, through the stand-ins in stubs/, with CrewAwards loaded
// by the stand-in mod loader. The plug-in's own log shows what it does; then each line read from standard input
// is typed into the ship's terminal and the terminal's reply printed.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using TMPro;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

// Top-level statements build the scene in a fixed order: the config and save folders, then the
// plug-ins, then the ship, players and round objects, then a scripted day whose calls reach the
// patched game methods. Time moves only through Frames and StandIn.Frame, in 0.1 s steps, so each
// scripted wait sets how many ticks the plug-in gets. During the quota phase the reel's text is
// polled every step. The terminal loop at the end runs until standard input closes.
Paths.ConfigPath = Path.Combine("BepInEx", "config");
ES3.SaveFolder = Path.Combine("BepInEx", "saves");
if (Directory.Exists(ES3.SaveFolder)) Directory.Delete(ES3.SaveFolder, true);   // an empty save at each start
// Both folders above must be set before this call, because each plug-in's constructor opens its
// config file under Paths.ConfigPath. The types load in the order given, and each Awake runs as
// its plug-in is added.
Chainloader.Load(typeof(ModMenu.MenuPlugin), typeof(CrewAwards.Plugin));
Console.WriteLine("  [menu] Crew Awards: " + string.Join(", ", ModMenu.MenuApi.List("Crew Awards")));

T Make<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();
GameObject Box(string name, Vector3 at, Vector3 size)
{
    var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
    go.name = name;
    go.transform.position = at;
    go.transform.localScale = size;
    return go;
}
void Frames(float seconds, Action each = null)
{
    // Each step runs the callback and then one 0.1 s frame, so Frames(1) gives about ten frames.
    // Because t is a float sum, the count can be off by one.
    for (float t = 0; t < seconds; t += 0.1f) { each?.Invoke(); StandIn.Frame(0.1f); }
}

// ---- the ship: a 10 x 3 x 6 m room, the monitor on its back wall, the terminal by the right wall
var nm = Make<NetworkManager>("NetworkManager");
nm.StartHost();
// Client id 1 stands for Bob: ClientPlayerList below maps it to slot 1, and the Hello and Day
// messages are delivered as if they came from 1.
nm.ConnectClient(1);
var ship = new GameObject("HangarShip").transform;
foreach (var (name, at, size) in new[] {
    ("BackWall", new Vector3(0, 1.5f, 3.1f), new Vector3(10, 3, 0.2f)), ("FrontWall", new Vector3(0, 1.5f, -3.1f), new Vector3(10, 3, 0.2f)),
    ("LeftWall", new Vector3(-5.1f, 1.5f, 0), new Vector3(0.2f, 3, 6)), ("RightWall", new Vector3(5.1f, 1.5f, 0), new Vector3(0.2f, 3, 6)) })
    Box(name, at, size).transform.SetParent(ship, true);

var mapTexture = new RenderTexture(1040, 720, 24, RenderTextureFormat.ARGB32);
var screenOn = new Material(Shader.Find("HDRP/Unlit")) { name = "ScreenOn" };
screenOn.SetTexture("_MainTex", mapTexture);
var monitor = Box("MonitorMesh", new Vector3(0, 1.7f, 2.9f), new Vector3(1.2f, 0.8f, 0.1f));
monitor.transform.SetParent(ship, true);
monitor.GetComponent<MeshRenderer>().sharedMaterials = new[] { new Material(Shader.Find("HDRP/Lit")) { name = "MonitorBody" }, screenOn };
var map = Make<ManualCameraRenderer>("MapScreen");
map.mesh = monitor.GetComponent<MeshRenderer>();
// Index 1 is the second of the two materials given to the monitor, which is the screen material.
map.materialIndex = 1;
map.onScreenMat = screenOn;
// The off material is a copy of the screen material under another name, so it starts with the same
// map texture.
map.offScreenMat = new Material(screenOn) { name = "ScreenOff" };
map.cam = Make<Camera>("MapCamera");
map.cam.targetTexture = mapTexture;

var terminal = Make<Terminal>("Terminal");
terminal.transform.position = new Vector3(4.5f, 0, 0);
// CreditsNode(90) below asks for 90 of these credits; SpendPatch records whatever the terminal
// takes off.
terminal.groupCredits = 900;
terminal.screenText = Make<TMP_InputField>("TerminalScreen");
terminal.screenText.text = "";
var hud = Make<HUDManager>("HUDManager");
hud.UIAudio = Make<AudioSource>("UIAudio");
var tod = Make<TimeOfDay>("TimeOfDay");
tod.profitQuota = 300;
tod.daysUntilDeadline = 3;
var round = Make<RoundManager>("RoundManager");
var gnm = Make<GameNetworkManager>("GameNetworkManager");
gnm.currentSaveFileName = "LCSaveFile1";

PlayerControllerB Player(string name)
{
    var p = Make<PlayerControllerB>(name);
    p.playerUsername = name;
    p.health = 100;
    p.isPlayerControlled = true;
    p.isInHangarShipRoom = true;
    p.ItemSlots = new GrabbableObject[4];
    return p;
}
var alice = Player("Alice");
var bob = Player("Bob");
gnm.localPlayerController = alice;

var sor = new GameObject("StartOfRound").AddComponent<StartOfRound>();
sor.allPlayerScripts = new[] { alice, bob };
// The keys are client ids and the values are indexes into allPlayerScripts.
sor.ClientPlayerList = new() { [0] = 0, [1] = 1 };
sor.localPlayerController = alice;
sor.elevatorTransform = ship;
sor.mapScreen = map;
sor.inShipPhase = true;
sor.collidersAndRoomMaskAndDefault = LayerMask.GetMask("Room", "Colliders", "Default");
sor.shipInnerRoomBounds = Box("ShipInnerRoomBounds", new Vector3(0, 1.5f, 0), new Vector3(10, 3, 6)).GetComponent<BoxCollider>();
// The trigger has the room's full 10 x 3 x 6 size, so it marks the inside of the ship.
sor.shipInnerRoomBounds.isTrigger = true;
// Stats are kept per slot, so Alice in slot 0 has 31 and Bob in slot 1 has 12.
sor.gameStats = new EndOfGameStats { allPlayerStats = new[] { new PlayerStats { turnAmount = 31 }, new PlayerStats { turnAmount = 12 } } };

GrabbableObject Scrap(string name, int value)
{
    var g = Make<GrabbableObject>(name);
    g.scrapValue = value;
    g.itemProperties = ScriptableObject.CreateInstance<Item>();
    g.itemProperties.itemName = name;
    g.itemProperties.isScrap = true;
    return g;
}

// What the reel shows, printed as a player in front of it would read it.
string shown = "";
// Walks up the parent chain, so any descendant of the reel object counts.
bool OnReel(Transform t) => t != null && (t.name == "CrewAwards.Reel" || OnReel(t.parent));
void Watch()
{
    var text = string.Join(" | ", UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>()
        .Where(t => OnReel(t.transform) && !string.IsNullOrEmpty(t.text)).Select(t => t.text));
    // Text is printed only when it changes and is not empty. shown still takes an empty value, so
    // the same text prints again after the reel goes blank.
    if (text != shown && text != "") Console.WriteLine("  [reel] " + text);
    shown = text;
}

// ---- one day
Console.WriteLine("== the session starts; Bob (a modded client) joins");
// Calling Start runs SessionStartPatch's postfix.
sor.Start();
StandIn.Frame(0.1f);
nm.CustomMessagingManager.Deliver("CrewAwards.Hello", 1, new byte[0]);

Console.WriteLine("== the ship lands; the crew goes out");
sor.inShipPhase = false;
sor.shipHasLanded = true;
Frames(1);
alice.isInHangarShipRoom = bob.isInHangarShipRoom = false;
terminal.LoadNewNodeIfAffordable(CreditsNode(90));
// About 200 frames at 1.2 m each moves Alice roughly 240 m along x.
Frames(20, () => alice.transform.position += new Vector3(1.2f, 0, 0));
alice.isInsideFactory = true;
Frames(15);
// Health goes from 100 to 15; DamagePatch's prefix captures the 100 first.
alice.DamagePlayer(85);
Frames(6);
alice.isInsideFactory = false;

var creature = Make<EnemyAI>("Thumper");
creature.enemyType = ScriptableObject.CreateInstance<EnemyType>();
creature.enemyType.enemyName = "Thumper";
creature.enemyHP = 3;
round.SpawnedEnemies.Add(creature);
// Force 1 against 3 HP kills the creature on the third hit, credited to player 1. HitPatch sees
// each hit before it is applied.
for (int hit = 0; hit < 3; hit++) { creature.HitEnemyServerRpc(1, 1); Frames(0.5f); }

Console.WriteLine("== the crew carries scrap aboard and the ship leaves");
alice.isInHangarShipRoom = true;
// The scrap starts outside the ship and not persisted, so ElevatorPatch's prefix captures (false,
// false).
alice.SetItemInElevator(true, true, Scrap("Gold bar", 210));
Frames(2);
bob.isInHangarShipRoom = true;
bob.SetItemInElevator(true, true, Scrap("Brass bell", 95));
Frames(1);
sor.ShipHasLeft();
sor.shipHasLanded = false;
sor.inShipPhase = true;

Console.WriteLine("== the day ends; Bob's client sends its day tally");
sor.EndOfGame();
using (var w = new FastBufferWriter(128, Allocator.Temp))
{
    w.WriteValueSafe((byte)1);
    // The payload is 58 bytes: a byte 1, the count, then seven doubles, well inside the writer's
    // 128.
    double[] bobsDay = { 30, 30, 0, 412, 95, 12, 0 };   // damage, dmg-alive, shaves, walked-m, ship-s, dark-s, spent
    w.WriteValueSafe((byte)bobsDay.Length);
    foreach (var v in bobsDay) w.WriteValueSafe(v);
    nm.CustomMessagingManager.Deliver("CrewAwards.Day", 1, w.ToArray());
}
Frames(1);
gnm.SaveGame();

Console.WriteLine("== the quota is met");
// 305 is at least the quota of 300 set above.
tod.quotaFulfilled = 305;
hud.displayingNewQuota = true;
tod.SetNewProfitQuota();
Frames(4, Watch);
hud.displayingNewQuota = false;
Frames(60, Watch);
var sounds = UnityEngine.Object.FindObjectsOfType<AudioSource>().SelectMany(s => s.Played).Select(p => p.clip.name);
Console.WriteLine("  [sound] " + string.Join(", ", sounds));

Console.WriteLine("== at the terminal (type AWARDS, AWARDS ALL, AWARDS DEBUG)");
for (string line; (line = Console.ReadLine()) != null;)
{
    Console.WriteLine("> " + line);
    // A null reply is shown as the fallback text.
    Console.WriteLine(terminal.Submit(line) ?? "(the game has no such command here)");
}

// A static local function, which may be called above its declaration, as at the first landing.
static TerminalNode CreditsNode(int cost)
{
    var node = ScriptableObject.CreateInstance<TerminalNode>();
    node.itemCost = cost;
    return node;
}
