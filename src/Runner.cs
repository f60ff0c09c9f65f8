/*
 * Hooks game methods with Harmony and drives the mod's parts from one component's frame callbacks.
 * A prefix that needs an earlier value passes it to its postfix through __state: health before
 * damage, an item's place before SetItemInElevator, and credits before a terminal purchase. Every
 * patch and every frame step catches and logs its own exceptions, so none leaves the patched
 * method or the frame. Update stops the reel and does nothing else while Net.Online is false;
 * otherwise it registers, greets and ticks in a fixed order, and the reel's late step runs in
 * LateUpdate.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using GameNetcodeStuff;
using HarmonyLib;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace CrewAwards
{
    // ---------------------------------------------------------------- harmony patches
    [HarmonyPatch(typeof(StartOfRound), nameof(StartOfRound.Start))]
    internal static class SessionStartPatch
    {
        [HarmonyPostfix]
        private static void Postfix()
        {
            // All five calls share one try, so if one throws, those after it are skipped for this
            // session start.
            try
            {
                Net.OnSessionStart();
                Local.OnSessionStart();
                Plaque.OnSessionStart();
                Reel.OnSessionStart();
                Host.OnSessionStart();
            }
            catch (Exception e) { Plugin.Log.LogError("CrewAwards: session start: " + e); }
        }
    }

    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.DamagePlayer))]
    internal static class DamagePatch
    {
        [HarmonyPrefix]
        private static void Prefix(PlayerControllerB __instance, out int __state) { __state = __instance.health; }

        [HarmonyPostfix]
        private static void Postfix(PlayerControllerB __instance, int __state)
        {
            try { Local.OnDamaged(__instance, __state); }
            catch (Exception e) { Plugin.Log.LogError("CrewAwards: damage: " + e); }
        }
    }

    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.SetItemInElevator))]
    internal static class ElevatorPatch
    {
        [HarmonyPrefix]
        private static void Prefix(GrabbableObject gObject, out (bool was, bool persisted) __state)
            => __state = gObject != null ? (gObject.isInShipRoom, gObject.scrapPersistedThroughRounds) : (false, true);

        [HarmonyPostfix]
        private static void Postfix(PlayerControllerB __instance, GrabbableObject gObject, (bool was, bool persisted) __state)
        {
            try { Host.OnElevator(__instance, gObject, __state.was, __state.persisted); }
            catch (Exception e) { Plugin.Log.LogError("CrewAwards: elevator: " + e); }
        }
    }

    [HarmonyPatch(typeof(EnemyAI), nameof(EnemyAI.HitEnemyServerRpc))]
    internal static class HitPatch
    {
        [HarmonyPrefix]
        private static void Prefix(EnemyAI __instance, int playerWhoHit)
        {
            // As a prefix, this runs before the force is taken off, so Host.OnHit sees the HP and
            // dead flag from before this hit.
            try { Host.OnHit(__instance, playerWhoHit); }
            catch (Exception e) { Plugin.Log.LogError("CrewAwards: hit: " + e); }
        }
    }

    [HarmonyPatch(typeof(Terminal), "LoadNewNodeIfAffordable")]
    internal static class SpendPatch
    {
        /// <summary>
        /// If credits did not change, OnSpent gets 0; if they rose, it gets a negative amount.
        /// </summary>
        [HarmonyPrefix]
        private static void Prefix(Terminal __instance, out int __state) { __state = __instance.groupCredits; }

        [HarmonyPostfix]
        private static void Postfix(Terminal __instance, int __state)
        {
            // credits deducted by the terminal for whatever was just bought.
            try { Local.OnSpent(__state - __instance.groupCredits); }
            catch (Exception e) { Plugin.Log.LogError("CrewAwards: spend: " + e); }
        }
    }

    // ------------------------------------------------------ driver + lifecycle
    internal sealed class Runner : MonoBehaviour
    {
        private void Update()
        {
            try
            {
                // Net.Register and every tick are skipped until Net.Online is true again.
                if (!Net.Online) { Reel.Stop(); return; }

                Net.Register();
                Net.TickHello();

                Local.Tick();
                Host.Tick();
                Reel.Tick();
                Xmas.Tick();
                Plaque.Tick();
            }
            catch (Exception e) { Plugin.Log.LogError("CrewAwards: " + e); }
        }

        private void LateUpdate()
        {
            // LateUpdate runs after every Update in the frame, so the reel's late step follows all
            // the ticks.
            try { Reel.LateTick(); }
            catch (Exception e) { Plugin.Log.LogError("CrewAwards: reel: " + e); }
        }
    }
}
