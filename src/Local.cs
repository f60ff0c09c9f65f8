/*
 * Keeps the local player's running counters for the current day. Damage and spend hooks add to Day
 * as events happen, and Tick samples movement, ship time and darkness every frame. OnDayEnd
 * settles a pending close shave, sends a copy of the counters through Net, and clears them for the
 * next day. OnSessionStart resets everything at the start of a session.
 */
using System;
using GameNetcodeStuff;
using UnityEngine;

namespace CrewAwards;

internal static class Local
{
	internal static readonly DayCounters Day = new DayCounters();

	internal const float ShaveHp = 20f;

	/// <summary>
	/// Time when health first dropped below 20 while alive, or -1 when no close shave is pending.
	/// </summary>
	private static float _shaveAt = -1f;

	/// <summary>
	/// Position from the previous Tick. It is only used when _hadPos is true.
	/// </summary>
	private static Vector3 _lastPos;

	private static bool _hadPos;

	/// <summary>
	/// Next time the light checks may run; darkness is sampled every 0.5 s.
	/// </summary>
	private static float _nextDark;

	internal static bool LastDark;

	internal static bool LastOwnLight;

	internal static bool LastNearLight;

	private static PlayerControllerB Me => (GameNetworkManager.Instance != null) ? GameNetworkManager.Instance.localPlayerController : null;

	internal static void OnSessionStart()
	{
		Day.Clear();
		_shaveAt = -1f;
		_hadPos = false;
	}

	/// <summary>
	/// Only counts the local player. Health after the hit is floored at 0 and forced to 0 on death.
	/// From 35 health down to 12, 23 damage is added and the close-shave timer starts, because
	/// health crossed from at least 20 to below 20 while alive. The timer only starts if none is
	/// pending.
	/// </summary>
	internal static void OnDamaged(PlayerControllerB p, int before)
	{
		if (p != null && p == Me)
		{
			int after = Math.Max(0, p.health);
			if (p.isPlayerDead)
			{
				after = 0;
			}
			int lost = before - after;
			if (lost > 0)
			{
				Day[Stat.Damage] += lost;
				if (before >= ShaveHp && after < ShaveHp && after > 0 && !p.isPlayerDead && _shaveAt < 0f)
				{
					_shaveAt = Time.time;
				}
			}
		}
	}

	internal static void OnSpent(int credits)
	{
		if (credits > 0)
		{
			Day[Stat.Spent] += credits;
			Host.Log($"spent {credits} credits at the terminal");
		}
	}

	internal static void Tick()
	{
		PlayerControllerB me = Me;
		StartOfRound s = StartOfRound.Instance;
		if (me == null || s == null)
		{
			_hadPos = false;
			return;
		}
		float deltaTime = Time.deltaTime;
		bool alive = me.isPlayerControlled && !me.isPlayerDead;
		// A pending shave counts once the player has stayed alive for 5 s. Death cancels it.
		if (_shaveAt >= 0f)
		{
			if (me.isPlayerDead)
			{
				_shaveAt = -1f;
			}
			else if (Time.time - _shaveAt >= Host.CloseShaveConfirm)
			{
				Day[Stat.CloseShaves] += 1.0;
				_shaveAt = -1f;
				Host.Log("close shave");
			}
		}
		bool onMoon = s.shipHasLanded && !s.inShipPhase;
		Vector3 position = me.transform.position;
		// Only horizontal movement is counted. Steps of 1.5 units or more in one frame are
		// dropped. The position is stored every frame even when nothing is counted, so resuming
		// later does not add the gap.
		if (onMoon && alive && !me.inVehicleAnimation && _hadPos)
		{
			Vector3 step = position - _lastPos;
			step.y = 0f;
			float walked = step.magnitude;
			if (walked < 1.5f)
			{
				Day[Stat.Distance] += walked;
			}
		}
		_lastPos = position;
		_hadPos = true;
		if (onMoon && alive && me.isInHangarShipRoom)
		{
			Day[Stat.ShipTime] += deltaTime;
		}
		if (Time.time >= _nextDark)
		{
			_nextDark = Time.time + 0.5f;
			// Each sample starts as not dark. Darkness requires being alive inside the facility
			// after landing, with neither a personal light nor a visible facility light.
			LastDark = false;
			if (onMoon && alive && me.isInsideFactory)
			{
				LastOwnLight = HasOwnLight(me);
				LastNearLight = !LastOwnLight && NearFacilityLight(me);
				LastDark = !LastOwnLight && !LastNearLight;
			}
		}
		if (LastDark && onMoon && alive && me.isInsideFactory)
		{
			Day[Stat.DarkTime] += deltaTime;
		}
	}

	private static bool HasOwnLight(PlayerControllerB me)
	{
		if (me.helmetLight != null && me.helmetLight.enabled)
		{
			return true;
		}
		// A flashlight counts from any slot, not just the held one, when it is in use.
		if (me.ItemSlots != null)
		{
			foreach (GrabbableObject item in me.ItemSlots)
			{
				if (item is FlashlightItem { isBeingUsed: true })
				{
					return true;
				}
			}
		}
		return false;
	}

	private static bool NearFacilityLight(PlayerControllerB me)
	{
		RoundManager rm = RoundManager.Instance;
		if (rm == null || rm.allPoweredLights == null)
		{
			return false;
		}
		// Checks from the camera, or from 1.6 units above the feet when there is no camera.
		Vector3 eye = ((me.gameplayCamera != null) ? me.gameplayCamera.transform.position : (me.transform.position + Vector3.up * 1.6f));
		int mask = StartOfRound.Instance.collidersAndRoomMaskAndDefault;
		foreach (Light light in rm.allPoweredLights)
		{
			if (light != null && light.isActiveAndEnabled && !(light.intensity <= 0.01f))
			{
				Vector3 position = light.transform.position;
				// Lights count within their range, capped at 12 units.
				float range = Mathf.Min(light.range, 12f);
				float dist = Vector3.Distance(eye, position);
				if (!(dist > range))
				{
					// Casts to a point just short of the light (0.5 units, or half the distance
					// when closer), so the light's own fixture does not block the line. For a
					// light 4 units away, the cast ends 3.5 units from the eye.
					Vector3 p = position + (eye - position).normalized * Mathf.Min(0.5f, dist * 0.5f);
					if (!Physics.Linecast(eye, p, mask, QueryTriggerInteraction.Ignore))
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	internal static void OnDayEnd()
	{
		PlayerControllerB me = Me;
		if (me == null)
		{
			return;
		}
		if (_shaveAt >= 0f && !me.isPlayerDead)
		{
			Day[Stat.CloseShaves] += 1.0;
			Host.Log("close shave (day ended alive)");
		}
		_shaveAt = -1f;
		// Damage only counts as survived if the player is alive when the day ends.
		Day[Stat.DamageSurvived] = (me.isPlayerDead ? 0.0 : Day[Stat.Damage]);
		Host.Log("own day tally: " + Day.Text());
		// A clone is sent, so the Clear that follows does not empty the array that was sent.
		Net.SendDayTally((double[])Day.V.Clone());
		Day.Clear();
	}
}
