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
            try { Host.OnHit(__instance, playerWhoHit); }
            catch (Exception e) { Plugin.Log.LogError("CrewAwards: hit: " + e); }
        }
    }

    [HarmonyPatch(typeof(Terminal), "LoadNewNodeIfAffordable")]
    internal static class SpendPatch
    {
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

    // ------------------------------------------------------- the local players
    /// <summary>
    /// Vanilla facts only ever exist on the machine that owns them — the local
    /// PlayerControllerB — so the acts that live there are counted there. The host
    /// counts none of them for a remote crew; their clients state them as day tallies.
    /// </summary>
    internal static class Local
    {
        internal static readonly DayCounters Day = new DayCounters();

        internal static void OnSessionStart() { Day.Clear(); _shaveAt = -1f; _hadPos = false; }

        // -- damage ------------------------------------------------------------

        internal const float ShaveHp = 20f;

        internal static void OnDamaged(PlayerControllerB p, int before)
        {
            if (p == null || p != Me) return;

            // Health after the hit; a dead player counts as zero.
            int after = Mathf.Max(0, p.health);
            if (p.isPlayerDead) after = 0;

            int got = before - after;
            if (got <= 0) return;

            Day[Stat.Damage] += got;

            // A close shave is dropping below ShaveHp and still standing five
            // seconds later, or when the day ends. Arm a timer here; dying
            // disarms it.
            if (before >= ShaveHp && after < ShaveHp && after > 0 && !p.isPlayerDead && _shaveAt < 0f)
                _shaveAt = Time.time;
        }

        internal static void OnSpent(int credits)
        {
            if (credits <= 0) return;
            Day[Stat.Spent] += credits;
            Host.Log($"spent {credits} credits at the terminal");
        }

        internal static void Tick()
        {
            var me = Me;
            var som = StartOfRound.Instance;
            if (me == null || som == null) { _hadPos = false; return; }

            float dt = Time.deltaTime;

            // Controlling a body and not dead.
            bool alive = me.isPlayerControlled && !me.isPlayerDead;

            // -- close shave: still upright 5s after dropping under 20 -----------
            if (_shaveAt >= 0f)
            {
                if (me.isPlayerDead) _shaveAt = -1f;
                else if (Time.time - _shaveAt >= 5f)
                {
                    Day[Stat.CloseShaves] += 1;
                    _shaveAt = -1f;
                    Host.Log("close shave");
                }
            }

            // Landed on a moon, not in orbit.
            bool working = som.shipHasLanded && !som.inShipPhase;

            // -- distance walked while landed -------------------------------------
            // Only when the delta is small enough to be walking: a teleport
            // moves them far in one frame and counts nothing.
            var pos = me.transform.position;
            if (working && alive && !me.inVehicleAnimation && _hadPos)
            {
                var step = pos - _lastPos;
                step.y = 0f;
                float d = step.magnitude;
                if (d < 1.5f) Day[Stat.Distance] += d;
            }
            _lastPos = pos;
            _hadPos = true;

            // -- time standing in the ship ----------------------------------------
            if (working && alive && me.isInHangarShipRoom) Day[Stat.ShipTime] += dt;

            // -- dark inside ------------------------------------------------------
            // Lit = the helmet lamp or a switched-on flashlight in any slot, OR a
            // powered facility light close by with nothing in between. Checked
            // twice a second — allPoweredLights is the whole facility, and this
            // method runs every frame.
            if (Time.time >= _nextDark)
            {
                _nextDark = Time.time + 0.5f;
                LastDark = false;
                if (working && alive && me.isInsideFactory)
                {
                    LastOwnLight = HasOwnLight(me);
                    LastNearLight = !LastOwnLight && NearFacilityLight(me);
                    LastDark = !LastOwnLight && !LastNearLight;
                }
            }
            if (LastDark && working && alive && me.isInsideFactory) Day[Stat.DarkTime] += dt;
        }

        internal static bool LastDark;
        internal static bool LastOwnLight;
        internal static bool LastNearLight;

        private static bool HasOwnLight(PlayerControllerB me)
        {
            if (me.helmetLight != null && me.helmetLight.enabled) return true;
            if (me.ItemSlots != null)
                foreach (var it in me.ItemSlots)
                    if (it is FlashlightItem f && f.isBeingUsed) return true;
            return false;
        }

        private static bool NearFacilityLight(PlayerControllerB me)
        {
            var rm = RoundManager.Instance;
            if (rm == null || rm.allPoweredLights == null) return false;

            var eye = me.gameplayCamera != null ? me.gameplayCamera.transform.position : me.transform.position + Vector3.up * 1.6f;
            int mask = StartOfRound.Instance.collidersAndRoomMaskAndDefault;

            foreach (var l in rm.allPoweredLights)
            {
                if (l == null || !l.isActiveAndEnabled || l.intensity <= 0.01f) continue;
                var at = l.transform.position;
                float reach = Mathf.Min(l.range, 12f);
                float dist = Vector3.Distance(eye, at);
                if (dist > reach) continue;

                // An unobstructed line from the eye to just short of the lamp
                // counts as lit; a wall or floor in between does not.
                var near = at + (eye - at).normalized * Mathf.Min(0.5f, dist * 0.5f);
                if (!Physics.Linecast(eye, near, mask, QueryTriggerInteraction.Ignore))
                    return true;
            }
            return false;
        }

        // -- the day ended -------------------------------------------------------

        internal static void OnDayEnd()
        {
            var me = Me;
            if (me == null) return;

            if (_shaveAt >= 0f && !me.isPlayerDead) { Day[Stat.CloseShaves] += 1; Host.Log("close shave (day ended alive)"); }
            _shaveAt = -1f;

            // Damage survived: the day's damage if alive at the end, else none.
            Day[Stat.DamageSurvived] = me.isPlayerDead ? 0 : Day[Stat.Damage];

            Host.Log("own day tally: " + Day.Text());

            Net.SendDayTally((double[])Day.V.Clone());
            Day.Clear();
        }

        private static float _shaveAt = -1f;
        private static Vector3 _lastPos;
        private static bool _hadPos;
        private static float _nextDark;

        private static PlayerControllerB Me
            => GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
    }

    // ------------------------------------------------------ driver + lifecycle
    internal sealed class Runner : MonoBehaviour
    {
        private void Update()
        {
            try
            {
                if (!Net.Online) { Reel.Stop(); return; }

                Net.Register();
                Net.TickHello();

                Local.Tick();
                Host.Tick();
                Reel.Tick();
                Plaque.Tick();
            }
            catch (Exception e) { Plugin.Log.LogError("CrewAwards: " + e); }
        }

        private void LateUpdate()
        {
            try { Reel.LateTick(); }
            catch (Exception e) { Plugin.Log.LogError("CrewAwards: reel: " + e); }
        }
    }
}
