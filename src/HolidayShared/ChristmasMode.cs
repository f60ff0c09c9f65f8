/*
 * Declares a three-way holiday setting: left automatic, or forced on or off.
 */
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using HarmonyLib;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

namespace HolidayShared
{
    internal enum ChristmasMode { Auto, On, Off }
}
